// Stand-in for the host game's weapons and combat: the gun and its bullets, the laser, the melee
// weapon, hurt colliders, enemies and the player's avatar. There are no physics: an active hurt
// collider touches every enemy in the scene.
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;

public class ItemGun : MonoBehaviour
{
  public GameObject bulletPrefab;

  private void Start()
  {
  }

  public void Shoot()
  {
    if (PhotonNetwork.InRoom) GetComponent<PhotonView>().RPC("ShootBulletRPC", RpcTarget.All);
    else ShootBulletRPC();
  }

  [PunRPC]
  public void ShootBulletRPC()
  {
    GameObject bullet = Instantiate(bulletPrefab, transform.position, transform.rotation);
    HurtCollider hurtCollider = bullet.transform.GetComponentInChildren<HurtCollider>(true);
    hurtCollider.playerCausingHurt = PlayerAvatar.instance;
  }
}

public class ItemGunLaser : MonoBehaviour
{
  public ItemGun itemGun;
  public SemiLaser semiLaser;
  /// <summary>Set by the player's part while the trigger is held.</summary>
  public bool firing;

  private void Update()
  {
    if (firing) LaserShooting();
    else semiLaser.hurtCollider.gameObject.SetActive(false);
  }

  public void LaserShooting()
  {
    semiLaser.hurtCollider.gameObject.SetActive(true);
  }
}

public class SemiLaser : MonoBehaviour
{
  public HurtCollider hurtCollider;
}

public class ItemMelee : MonoBehaviour
{
  public HurtCollider hurtCollider;
  public bool swingLogicOnly;
  /// <summary>Set by the player's part for the length of a swing.</summary>
  public bool swinging;

  private void Start()
  {
  }

  private void Update()
  {
    if (swinging) StateSwinging();
    else hurtCollider.gameObject.SetActive(false);
  }

  public void StateSwinging()
  {
    hurtCollider.gameObject.SetActive(true);
  }
}

public class HurtCollider : MonoBehaviour
{
  public int playerDamage;
  public int enemyDamage;
  public PlayerAvatar playerCausingHurt;
  private readonly List<Enemy> hurtEnemies = new();

  private void OnEnable()
  {
    hurtEnemies.Clear();
  }

  private void Update()
  {
    foreach (var enemy in FindObjectsOfType<Enemy>().Except(hurtEnemies).ToList())
    {
      hurtEnemies.Add(enemy);
      EnemyHurt(enemy);
    }
  }

  public void EnemyHurt(Enemy enemy)
  {
    enemy.Hurt(enemyDamage, transform.position);
  }
}

public class Enemy : MonoBehaviour
{
  public int health = 100;

  public void Hurt(int damage, Vector3 hitPosition)
  {
    health -= damage;
  }
}

public class PlayerAvatar : MonoBehaviour
{
  public static PlayerAvatar instance;
  public PlayerHealth playerHealth;

  private void Awake()
  {
    instance = this;
    playerHealth = GetComponent<PlayerHealth>();
  }
}

public class PlayerHealth : MonoBehaviour
{
  public int health = 100;
  public int maxHealth = 100;

  public void Heal(int amount, bool effect)
  {
    health = Math.Min(health + amount, maxHealth);
  }
}

public class PlayerController : MonoBehaviour
{
  public static PlayerController instance;
  public GameObject physGrabObject;

  private void Awake()
  {
    instance = this;
  }
}
