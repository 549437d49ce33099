/*
 * Keeps two string-keyed tables on the StatsManager: per-weapon upgrade counts keyed Type_id_name,
 * and the total upgrades bought per type, which DroneUpgrade.Cost uses for pricing. AddUpgrade
 * finds which stored id belongs to a weapon by comparing the weapon's current upgrades with each
 * stored group. It then adds one to the matching entry or opens a new id, and updates the weapon's
 * own manager and the type total.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using UnityEngine;

namespace WeaponUpgrades;

[HarmonyPatch(typeof(StatsManager))]
public class StatsManagerPatch {
    public static Dictionary<string, int> upgradesInfo = new();
    public static Dictionary<string, int> upgradeCounts = new();

    [HarmonyPostfix]
    [HarmonyPatch("Start")]
    public static void StartPostfix(StatsManager __instance) {
        // Fresh dictionaries are created on each Start and added to dictionaryOfDictionaries under
        // the two names shown; Add throws if a name is already present.
        upgradesInfo = new Dictionary<string, int>();
        upgradeCounts = new Dictionary<string, int>();
        WeaponUpgrades.Logger.LogInfo("Initialising data...");
        __instance.dictionaryOfDictionaries.Add("weaponUpgrades", upgradesInfo);
        __instance.dictionaryOfDictionaries.Add("weaponUpgradeCounts", upgradeCounts);
    }

    public static void AddUpgrade(MonoBehaviour weapon, DroneUpgrade.UpgradeType type) {
        try {
            var manager = weapon.GetComponent<WeaponUpgradeManager>();
            // The stored entry is matched before manager.AddUpgrade runs, because matching
            // compares against the upgrades the weapon had before this one.
            AddUpgrade(weapon.name, manager.upgrades, type);
            manager.AddUpgrade(type);
            if (!upgradeCounts.TryAdd(DroneUpgrade.UpgradeName(type), 1)) upgradeCounts[DroneUpgrade.UpgradeName(type)]++;
        } catch (Exception e) {
            WeaponUpgrades.Logger.LogError(e);
            // Errors are logged and rethrown, so the caller still sees the failure.
            throw;
        }
    }

    public static void AddUpgrade(string itemName, Dictionary<DroneUpgrade.UpgradeType, int> currentUpgrades, DroneUpgrade.UpgradeType type) {
        string weapon = null;
        var upgradesByWeapon = new Dictionary<string, Dictionary<DroneUpgrade.UpgradeType, int>>();
        var maxId = new Dictionary<string, int>();
        // Splits each key at its first two underscores: Battery_2_Gun gives type BATTERY, id 2 and
        // name Gun, and the name itself may contain underscores.
        foreach (var item in upgradesInfo) {
            var key = item.Key;
            var upgradeType = DroneUpgrade.GetUpgradeType(key.Substring(0, key.IndexOf('_')));
            key = key.Substring(key.IndexOf('_') + 1);
            var id = int.Parse(key.Substring(0, key.IndexOf('_')));
            var name = key.Substring(key.IndexOf('_') + 1);
            if (!maxId.TryAdd(name, id)) maxId[name] = Math.Max(maxId[name], id);
            // Groups keyed by id_name hold each stored type with its count, while maxId tracks the
            // highest id per name.
            if (!upgradesByWeapon.ContainsKey(key)) upgradesByWeapon.Add(key, new Dictionary<DroneUpgrade.UpgradeType, int>());
            upgradesByWeapon[key].Add(upgradeType, item.Value);
        }
        foreach(var pair in upgradesByWeapon) {
            // A group matches only with the same name and exactly the weapon's current type
            // counts; a weapon with no upgrades never matches, since every group holds at least
            // one entry.
            if (currentUpgrades.Count != pair.Value.Count) continue;
            var name = pair.Key.Substring(pair.Key.IndexOf('_') + 1);
            if (!name.Equals(itemName)) continue;
            var isMatch = true;
            foreach (var upgrade in pair.Value) {
                isMatch &= currentUpgrades.TryGetValue(upgrade.Key, out var value) && value == upgrade.Value;
            }
            if (!isMatch) continue;
            weapon = pair.Key;
            break;
        }
        string newKey;
        // With a match the existing id is reused: a Gun holding DAMAGE 2, stored as Damage_0_Gun =
        // 2, that gains BATTERY writes Battery_0_Gun.
        if (weapon != null) {
            newKey = DroneUpgrade.UpgradeName(type) + "_" + weapon;
        }
        else {
            // Without a match the weapon gets the next id for its name, so after ids 0 and 1 the
            // key uses 2, and a name not yet stored starts at id 0.
            if (maxId.ContainsKey(itemName)) {
                newKey = DroneUpgrade.UpgradeName(type) + "_" + (maxId[itemName] + 1) + "_" + itemName;
            }
            else {
                newKey = DroneUpgrade.UpgradeName(type) + "_0_" + itemName;
            }
        }
        // A new key starts at 1, and an existing key is increased by one.
        if (!upgradesInfo.TryAdd(newKey, 1)) upgradesInfo[newKey]++;
        foreach (var pair in upgradesInfo) {
            WeaponUpgrades.Logger.LogInfo(pair.Key + " " + pair.Value);
        }
    }
}
