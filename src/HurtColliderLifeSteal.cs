/*
 * Holds the fraction of dealt enemy damage healed back to the causing player.
 */
using UnityEngine;

namespace WeaponUpgrades;

public class HurtColliderLifeSteal : MonoBehaviour {
    
    public float lifeStealAmount = 0;
}
