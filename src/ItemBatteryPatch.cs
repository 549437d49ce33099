/*
 * Cuts the opening of ItemBattery.TryVisualUpdate so the method starts at the first load of a
 * static field named instance.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;

namespace WeaponUpgrades; 

[HarmonyPatch(typeof(ItemBattery))]
public class ItemBatteryPatch {
    
    [HarmonyTranspiler]
    [HarmonyPatch("TryVisualUpdate")]
    public static IEnumerable<CodeInstruction> SkipItemBatteryHostCheck(IEnumerable<CodeInstruction> instructions) {
        var instList = new List<CodeInstruction>(instructions);
        var index = instList.FindIndex(i => i.opcode == OpCodes.Ldsfld && i.operand is System.Reflection.FieldInfo {Name: "instance"});
        // Everything before that load is dropped; if no such load exists, FindIndex returns -1 and
        // RemoveRange throws.
        instList.RemoveRange(0, index);
        return instList;
    }
}
