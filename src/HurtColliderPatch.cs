/*
 * Heals the player who caused a hurt collider's enemy damage by a share of that damage, on the
 * host only.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

namespace WeaponUpgrades; 

[HarmonyPatch(typeof(HurtCollider))]
public class HurtColliderPatch {
    
    [HarmonyTranspiler]
    [HarmonyPatch("EnemyHurt")]
    public static IEnumerable<CodeInstruction> EnemyHurtTranspiler(IEnumerable<CodeInstruction> instructions) {
        foreach (var instruction in instructions) {
            // Before each transform getter call and each load of applyForce's address, the
            // delegate takes the int lying just below `this` plus `this` itself, returns the int
            // unchanged, and Ldarg_0 pushes `this` back for the original instruction.
            if (instruction.Calls(AccessTools.PropertyGetter(typeof(Component), "transform"))) {
                yield return OnEnemyDamaged();
                yield return new CodeInstruction(OpCodes.Ldarg_0);
            }
            else if (instruction.opcode == OpCodes.Ldflda && instruction.operand is {} field && field == AccessTools.Field(typeof(HurtCollider), "applyForce")) {
                yield return OnEnemyDamaged();
                yield return new CodeInstruction(OpCodes.Ldarg_0);
            }
            yield return instruction;
        }
    }

    private static CodeInstruction OnEnemyDamaged() {
        return Transpilers.EmitDelegate(delegate(int damage, HurtCollider instance) {
            // Damage always passes through unchanged; healing is skipped off-host, without a
            // lifesteal component, or without a causing player.
            if (!SemiFunc.IsMasterClientOrSingleplayer()) return damage;
            var lifeSteal = instance.GetComponent<HurtColliderLifeSteal>();
            if (lifeSteal == null) return damage;
            if (instance.playerCausingHurt == null) return damage;
            // Subtracting 0.001 before rounding up stops float error from adding a point: a
            // product a hair above 3 heals 3 rather than 4, 0.25 × 10 = 2.5 heals 3, and an amount
            // of 0 heals 0.
            instance.playerCausingHurt.playerHealth.Heal((int)Math.Ceiling(lifeSteal.lifeStealAmount * damage - 0.001f), true);
            return damage;
        });
    }
}
