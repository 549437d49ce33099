/*
 * Changes ShopManager.GetAllItemsFromStatsManager to drop upgrade drones whose type is disabled
 * and to price drones through DroneUpgrade.Cost.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;

namespace WeaponUpgrades; 

[HarmonyPatch(typeof(ShopManager))]
public class ShopManagerPatch {
    
    [HarmonyTranspiler]
    [HarmonyPatch("GetAllItemsFromStatsManager")]
    public static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions) {
        foreach (var instruction in instructions) {
            // The value about to be stored in local 0 is filtered first, so the method keeps only
            // enabled items.
            if (instruction.opcode == OpCodes.Stloc_0) {
                yield return Transpilers.EmitDelegate(FilterDisabledItems);
            }
            yield return instruction;
            if (instruction.opcode == OpCodes.Mul) {
                // After each multiplication, local 2 is loaded as the current Item and the product
                // is replaced by its drone-scaled cost.
                yield return new CodeInstruction(OpCodes.Ldloc_2);
                yield return Transpilers.EmitDelegate(delegate(float value, Item item) {
                    return DroneUpgrade.Cost(value, item);
                });
            }
        }
    }

    /// <summary>
    /// Filtering is lazy and runs as the result is enumerated.
    /// </summary>
    private static IEnumerable<Item> FilterDisabledItems(IEnumerable<Item> items) {
        foreach (var item in items) {
            var disabled = false;
            foreach (var pair in DroneUpgrade.droneNames) {
                // An item matching no drone name is kept; if several names match, the last match
                // decides.
                if (item.name.Contains(pair.Value)) disabled = !DroneUpgrade.Enabled(pair.Key);
            }
            if (disabled) continue;
            yield return item;
        }
    }
}
