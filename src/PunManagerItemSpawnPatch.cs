/*
 * Tracks which weapons spawned on the host and ties each one to its stored upgrade entries. The
 * ItemSpawnApply transpiler records the instance IDs of spawned guns and melee weapons.
 * RegisterForUpgrades then gives each recorded weapon a spawn index per name and applies the
 * upgrades saved under that index. ResetSpawn clears all three collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

namespace WeaponUpgrades; 

[HarmonyPatch(typeof(PunManager))]
public class PunManagerItemSpawnPatch {

    /// <summary>
    /// Maps each manager to its spawn index among weapons of the same name.
    /// </summary>
    public static Dictionary<WeaponUpgradeManager, int> weapons = new();
    public static Dictionary<string, int> itemIndices = new();
    /// <summary>
    /// Instance IDs of GameObjects seen as guns or melee weapons during ItemSpawnApply.
    /// </summary>
    public static HashSet<int> weaponInstanceIDs = new();

    [HarmonyTranspiler]
    [HarmonyPatch("ItemSpawnApply")]
    public static IEnumerable<CodeInstruction> ItemSpawnApplyTranspiler(IEnumerable<CodeInstruction> instructions) {
        foreach (var instruction in instructions) {
            yield return instruction;
            // After every local variable load, the value is treated as a GameObject, inspected,
            // and returned unchanged to the stack.
            if (instruction.IsLdloc()) {
                yield return Transpilers.EmitDelegate(delegate(GameObject obj) {
                    if (!SemiFunc.IsMasterClientOrSingleplayer()) return obj;
                    ItemGun itemGun = obj.GetComponent<ItemGun>();
                    ItemMelee itemMelee = obj.GetComponent<ItemMelee>();
                    if (itemGun != null || itemMelee != null) {
                        weaponInstanceIDs.Add(obj.GetInstanceID());
                        if (itemGun != null) WeaponUpgrades.Logger.LogInfo("Gun found: " + obj.name);
                        else { WeaponUpgrades.Logger.LogInfo("Melee weapon found: " + obj.name); }
                    }
                    return obj;
                });
            }
        }
    }

    public static void RegisterForUpgrades(GameObject obj) {
        // Only objects recorded at spawn are indexed; indices follow registration order, so two
        // weapons of the same name get 0 and then 1.
        if (weaponInstanceIDs.Contains(obj.GetInstanceID())) {
            var manager = obj.GetComponent<WeaponUpgradeManager>();
            AddIndex(manager.name);
            // Registering the same manager twice throws, since Dictionary.Add rejects a duplicate
            // key.
            weapons.Add(manager, itemIndices[manager.name]);
            ApplyWeaponUpgrades(manager);
        }
    }

    public static void ApplyWeaponUpgrades(WeaponUpgradeManager weapon) {
        if (!weapons.ContainsKey(weapon)) return;
        var index = weapons[weapon];
        foreach (DroneUpgrade.UpgradeType type in Enum.GetValues(typeof(DroneUpgrade.UpgradeType))) {
            // Keys have the form Type_index_name: index 1 of a weapon named Gun gives
            // Damage_1_Gun, the same format StatsManagerPatch writes.
            var key = DroneUpgrade.UpgradeName(type) + "_" + index + "_" + weapon.name;
            if (StatsManagerPatch.upgradesInfo.TryGetValue(key, out var value))
                weapon.SetUpgrade(type, value);
        }
    }

    private static void AddIndex(string name) {
        // A name seen for the first time starts at 0; each later one increments.
        if (!itemIndices.TryAdd(name, 0)) itemIndices[name]++;
    }

    public static void ResetSpawn() {
        weapons.Clear();
        itemIndices.Clear();
        weaponInstanceIDs.Clear();
    }

}
