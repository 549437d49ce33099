/*
 * Routes the price computed in ItemAttributes.GetValue through DroneUpgrade.Cost so upgrade drones
 * carry their scaled price.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;

namespace WeaponUpgrades; 

[HarmonyPatch(typeof(ItemAttributes))]
public class ItemAttributesPatch {

    [HarmonyTranspiler]
    [HarmonyPatch("GetValue")]
    public static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions) {
        foreach (var instruction in instructions) {
            yield return instruction;
            // After every multiplication the product and this ItemAttributes go to Cost, whose
            // result replaces the product; non-drone items come back unchanged.
            if (instruction.opcode == OpCodes.Mul) {
                yield return new CodeInstruction(OpCodes.Ldarg_0);
                yield return Transpilers.EmitDelegate(delegate(float value, ItemAttributes attributes) {
                    return DroneUpgrade.Cost(value, attributes.item);
                });
            }
        }
    }
}
