// Stand-in for the host game's items: the item data, their attributes and prices, the drone, the
// battery and the content that the game registers itself.
using System;
using System.Linq;
using Photon.Pun;
using UnityEngine;

public class Item
{
  public string name;
  public float value;
  public PrefabRef prefab;
}

public class PrefabRef
{
  public GameObject Prefab;
}

public class PhysGrabObject : MonoBehaviour
{
}

public class ItemAttributes : MonoBehaviour
{
  public Item item;
  public float value;

  private void Start()
  {
    if (SemiFunc.RunIsShop()) GetValue();
  }

  public void GetValue()
  {
    value = item.value * ShopManager.instance.itemValueMultiplier;
  }
}

public class ItemDrone : MonoBehaviour
{
  public PhysGrabObject magnetTargetPhysGrabObject;
  public ItemAttributes itemAttributes;

  private void Awake()
  {
    itemAttributes = GetComponent<ItemAttributes>();
  }
}

public class ItemBattery : MonoBehaviour
{
  public int batteryBars = 6;

  public void TryVisualUpdate()
  {
    if (!SemiFunc.IsMasterClientOrSingleplayer()) return;
    BatteryUI.instance.bars = batteryBars;
  }
}

/// <summary>
/// The battery display, showing the bars of the battery that last redrew it.
/// </summary>
public class BatteryUI
{
  public static BatteryUI instance = new();
  public int bars;
}

internal static class Content
{
  /// <summary>
  /// Registers an item whose prefab is an inactive GameObject, kept across levels, with the given
  /// components; its ItemAttributes point at the item.
  /// </summary>
  internal static GameObject Register(string name, float value, params Type[] components)
  {
    var prefab = Prefab(name);
    foreach (var type in components) prefab.AddComponent(type);
    var item = new Item { name = name, value = value, prefab = new PrefabRef { Prefab = prefab } };
    prefab.GetComponent<ItemAttributes>().item = item;
    StatsManager.instance.itemDictionary.Add(name, item);
    return prefab;
  }

  /// <summary>
  /// The game's own items: a gun, a laser gun, a melee weapon, the Grab Strength upgrade and a cart.
  /// </summary>
  internal static void RegisterGameItems()
  {
    Type[] itemComponents = [typeof(PhotonView), typeof(PhysGrabObject), typeof(ItemAttributes)];
    var bullet = Prefab("Bullet");
    var gun = Register("Item Gun Handgun", 3000, [.. itemComponents, typeof(ItemBattery), typeof(ItemGun)]);
    gun.GetComponent<ItemGun>().bulletPrefab = bullet;
    Collider(bullet, "Hurt Collider", true);
    var laser = Register("Item Gun Laser", 4000, [.. itemComponents, typeof(ItemBattery), typeof(ItemGun), typeof(ItemGunLaser), typeof(SemiLaser)]);
    laser.GetComponent<ItemGunLaser>().itemGun = laser.GetComponent<ItemGun>();
    laser.GetComponent<ItemGunLaser>().semiLaser = laser.GetComponent<SemiLaser>();
    laser.GetComponent<SemiLaser>().hurtCollider = Collider(laser, "Laser", false);
    var melee = Register("Item Melee Sword", 2000, [.. itemComponents, typeof(ItemMelee)]);
    melee.GetComponent<ItemMelee>().hurtCollider = Collider(melee, "Hurt Collider", false);
    var grabStrength = Register("Item Upgrade Player Grab Strength", 1000, itemComponents);
    Child(grabStrength, "Particle Effects", false);
    Register("Item Cart Small", 1500, itemComponents);
  }

  private static GameObject Prefab(string name)
  {
    var prefab = new GameObject(name);
    prefab.SetActive(false);
    UnityEngine.Object.DontDestroyOnLoad(prefab);
    return prefab;
  }

  private static GameObject Child(GameObject parent, string name, bool active)
  {
    var child = new GameObject(name);
    child.transform.parent = parent.transform;
    child.SetActive(active);
    return child;
  }

  private static HurtCollider Collider(GameObject parent, string name, bool active)
  {
    var collider = Child(parent, name, active).AddComponent<HurtCollider>();
    collider.enemyDamage = 10;
    collider.playerDamage = 10;
    return collider;
  }
}
