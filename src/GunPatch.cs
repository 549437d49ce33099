/*
 * Adds a WeaponUpgradeManager to each gun on Start and lets that manager adjust the HurtCollider
 * the gun uses when it shoots.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

namespace WeaponUpgrades; 

[HarmonyPatch(typeof(ItemGun))]
public class GunPatch {
    
    [HarmonyPostfix]
    [HarmonyPatch("Start")]
    public static void StartPostfix(ItemGun __instance) {
        // The check keeps a second manager from being added when one already exists.
        if (__instance.gameObject.GetComponent<WeaponUpgradeManager>() == null) __instance.gameObject.AddComponent<WeaponUpgradeManager>();
    }
    
    [HarmonyTranspiler]
    [HarmonyPatch("ShootBulletRPC")]
    public static IEnumerable<CodeInstruction> ShootTranspiler(IEnumerable<CodeInstruction> instructions) {
        foreach (var instruction in instructions) {
            yield return instruction;
            // After each call to GetComponentInChildren<HurtCollider>(bool), the gun is pushed and
            // the delegate takes the collider and gun off the stack; its return value replaces the
            // collider, so the original code continues with whatever UpdateCollider returns.
            if (instruction.Calls(AccessTools.Method(typeof(Component), "GetComponentInChildren", new[]{typeof(bool)}).MakeGenericMethod(typeof(HurtCollider)))) {
                yield return new CodeInstruction(OpCodes.Ldarg_0);
                yield return Transpilers.EmitDelegate(delegate(HurtCollider collider, ItemGun instance) {
                    var manager = instance.GetComponent<WeaponUpgradeManager>();
                    return manager.UpdateCollider(collider);
                });
            }
        }
    }
}
