/*
 * Drone components that run on the host and watch what the drone's magnet holds. Once the magnet
 * has held the same gun or melee weapon for more than two seconds, the drone records one upgrade
 * of its subclass's type on that weapon and is then removed. Update drives the timing,
 * OnUpgradeHost changes the shared purchase and upgrade data, and the OnUpgrade RPC plays a
 * particle effect and destroys the drone on every client. Static helpers map upgrade types to
 * names, setting flags, drone item names and shop prices that grow with the upgrades of that type
 * already bought.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Photon.Pun;
using UnityEngine;

namespace WeaponUpgrades;

public abstract class DroneUpgrade : MonoBehaviour {
    
    public enum UpgradeType { DAMAGE, BATTERY, LIFESTEAL } 

    private ItemDrone itemDrone;
    /// <summary>
    /// Seconds the current target has been held; reset whenever the target changes or is lost.
    /// </summary>
    private float time;
    private bool isWeapon;
    /// <summary>
    /// Last magnet target seen, so the weapon check and timer reset run only when the target
    /// changes.
    /// </summary>
    private PhysGrabObject prevObject;
    private new PhotonView photonView;
    
    protected abstract UpgradeType GetUpgradeType();

    private void Start() {
        itemDrone = GetComponent<ItemDrone>();
        photonView = GetComponent<PhotonView>();
        // Refreshes the view's cached MonoBehaviours so the OnUpgrade RPC on this component can be
        // found when it is invoked.
        photonView.RefreshRpcMonoBehaviourCache();
    }

    private void Update() {
        // Only the master client or a singleplayer game runs the timer and applies upgrades; other
        // clients only receive the RPC.
        if (!SemiFunc.IsMasterClientOrSingleplayer()) return;
        // No target, or being in the shop, clears the state so a later target starts counting from
        // zero.
        if (!itemDrone.magnetTargetPhysGrabObject || SemiFunc.RunIsShop()) {
            prevObject = null;
            time = 0;
        }
        else {
            if (prevObject != itemDrone.magnetTargetPhysGrabObject) {
                isWeapon = itemDrone.magnetTargetPhysGrabObject != null && (itemDrone.magnetTargetPhysGrabObject.GetComponent<ItemGun>() != null || itemDrone.magnetTargetPhysGrabObject.GetComponent<ItemMelee>() != null);
                prevObject = itemDrone.magnetTargetPhysGrabObject;
                time = 0;
            }
            if (!isWeapon) return;
            time += Time.deltaTime;
            // Subtracting 2 keeps the overshoot: a total of 2.03 leaves 0.03 rather than 0.
            if (time > 2) {
                time -= 2;
                OnUpgradeHost();
                // In a Photon room the RPC reaches every client including this one; offline the
                // method is called directly.
                if (PhotonNetwork.InRoom) {
                    photonView.RPC("OnUpgrade", RpcTarget.All);
                } else {
                    OnUpgrade();
                }
            }
        }
    }

    public static string UpgradeName(DroneUpgrade.UpgradeType type) {
        return type switch {
            DroneUpgrade.UpgradeType.DAMAGE => "Damage",
            DroneUpgrade.UpgradeType.BATTERY => "Battery",
            DroneUpgrade.UpgradeType.LIFESTEAL => "Lifesteal",
            _ => throw new InvalidEnumArgumentException()
        };
    }

    /// <summary>
    /// Inverse of UpgradeName; any string other than the three names matches no arm, and the switch
    /// expression throws.
    /// </summary>
    public static UpgradeType GetUpgradeType(string name) {
        return name switch {
            "Damage" => UpgradeType.DAMAGE,
            "Battery" => UpgradeType.BATTERY,
            "Lifesteal" => UpgradeType.LIFESTEAL
        };
    }

    public static bool Enabled(UpgradeType type) {
        return type switch {
            UpgradeType.DAMAGE => WeaponUpgrades.DamageUpgradeEnabled.Value,
            UpgradeType.BATTERY => WeaponUpgrades.BatteryUpgradeEnabled.Value,
            UpgradeType.LIFESTEAL => WeaponUpgrades.LifestealUpgradeEnabled.Value
        };
    }

    /// <summary>
    /// Item names of the upgrade drones, matched as substrings of item names by Cost and by the
    /// shop filter.
    /// </summary>
    public static Dictionary<UpgradeType, string> droneNames = getDroneNames();

    private static Transform effect = null;

    private static Dictionary<UpgradeType, string> getDroneNames() {
        var names = new Dictionary<UpgradeType, string>();
        names.Add(DroneUpgrade.UpgradeType.DAMAGE, "DamageUpgradeDrone");
        names.Add(DroneUpgrade.UpgradeType.BATTERY, "BatteryUpgradeDrone");
        names.Add(DroneUpgrade.UpgradeType.LIFESTEAL, "LifestealUpgradeDrone");
        return names;
    }

    /// <summary>
    /// Scales a base price by the type's factor and grows it linearly with upgrades of that type
    /// bought so far: original 100, factor 1.5, increase multiplier 0.2 and 3 prior upgrades give
    /// 100 × 1.5 × 1.6 = 240.
    /// </summary>
    public static float Cost(DroneUpgrade.UpgradeType type, float original) {
        // A missing count leaves upgradeCount at 0, so the first purchase costs the original times
        // the factor.
        StatsManagerPatch.upgradeCounts.TryGetValue(UpgradeName(type), out var upgradeCount);
        return type switch {
            DroneUpgrade.UpgradeType.DAMAGE => original * WeaponUpgrades.DamageCostFactor.Value *
                (1 + WeaponUpgrades.DamageCostIncreaseMultiplier.Value * upgradeCount),
            DroneUpgrade.UpgradeType.BATTERY => original * WeaponUpgrades.BatteryCostFactor.Value *
                (1 + WeaponUpgrades.BatteryCostIncreaseMultiplier.Value * upgradeCount),
            DroneUpgrade.UpgradeType.LIFESTEAL => original * WeaponUpgrades.LifestealCostFactor.Value *
                (1 + WeaponUpgrades.LifestealCostIncreaseMultiplier.Value * upgradeCount)
        };
    }

    /// <summary>
    /// The first drone name, in dictionary order, found in the item's name decides the type; any
    /// other item keeps its value.
    /// </summary>
    public static float Cost(float value, Item item) {
        foreach (var pair in droneNames) {
            if (item.name.Contains(pair.Value)) return Cost(pair.Key, value);
        }
        return value;
    }
    
    private void OnUpgradeHost() {
        // Takes one of this drone's item off the purchase record, removing the entry when it
        // reaches zero so no zero or negative count remains.
        if (StatsManager.instance.itemsPurchased.TryGetValue(itemDrone.itemAttributes.item.name, out int value)) {
            value--;
            if (value > 0) StatsManager.instance.itemsPurchased[itemDrone.itemAttributes.item.name] = value;
            else StatsManager.instance.itemsPurchased.Remove(itemDrone.itemAttributes.item.name);
        }
        isWeapon = itemDrone.magnetTargetPhysGrabObject != null && (itemDrone.magnetTargetPhysGrabObject.GetComponent<ItemGun>() != null || itemDrone.magnetTargetPhysGrabObject.GetComponent<ItemMelee>() != null);
        if (itemDrone.magnetTargetPhysGrabObject != null) {
            ItemGun gun = itemDrone.magnetTargetPhysGrabObject.GetComponent<ItemGun>();
            ItemMelee melee = itemDrone.magnetTargetPhysGrabObject.GetComponent<ItemMelee>();
            // A target carrying both components is treated as a gun.
            if (gun != null) {
                StatsManagerPatch.AddUpgrade(gun, GetUpgradeType());
            }else if (melee != null) {
                StatsManagerPatch.AddUpgrade(melee, GetUpgradeType());
            }
        }
    }

    [PunRPC]
    public void OnUpgrade() {
        // The effect is looked up once and cached for all drones: the first item whose key
        // contains both "Upgrade" and "Grab Strength" supplies its prefab child named "Particle
        // Effects".
        if (effect == null) {
            foreach(var item in StatsManager.instance.itemDictionary) {
                if (item.Key != null && item.Key.Contains("Upgrade") && item.Key.Contains("Grab Strength")) {
                    try {
                        // A failure is only logged, and the loop still stops at this item.
                        effect = item.Value.prefab.Prefab.GetComponent<Transform>().Find("Particle Effects");
                    } catch (Exception e) {
                        WeaponUpgrades.Logger.LogError(e);
                    }
                    break;
                }
            }
        }
        // SetActive(true) makes the spawned copy active whatever the source's active state.
        Instantiate(effect, itemDrone.transform.position, itemDrone.transform.rotation).gameObject.SetActive(true);
        Destroy(gameObject);
    }
}
