/*
 * Adds an upgrade manager to each melee weapon on Start and refreshes its hurt collider through
 * that manager before every swinging-state update.
 */
using HarmonyLib;

namespace WeaponUpgrades; 

[HarmonyPatch(typeof(ItemMelee))]
public class MeleePatch {
    
    [HarmonyPostfix]
    [HarmonyPatch("Start")]
    public static void StartPostfix(ItemMelee __instance) {
        if (__instance.gameObject.GetComponent<WeaponUpgradeManager>() == null) __instance.gameObject.AddComponent<WeaponUpgradeManager>();
    }

    [HarmonyPrefix]
    [HarmonyPatch("StateSwinging")]
    public static void StateSwingingPrefix(ItemMelee __instance) {
        var collider = __instance.hurtCollider;
        // A missing collider and swing-logic-only updates are skipped; the manager is expected to
        // exist because Start added it.
        if (!collider || __instance.swingLogicOnly) return;
        var manager = __instance.GetComponent<WeaponUpgradeManager>();
        manager.UpdateCollider(collider);
    }
}
