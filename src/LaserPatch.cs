/*
 * After each LaserShooting call, lets the gun's upgrade manager update the laser's hurt collider.
 */
using HarmonyLib;

namespace WeaponUpgrades; 

[HarmonyPatch(typeof(ItemGunLaser))]
public class LaserPatch {

    [HarmonyPostfix]
    [HarmonyPatch("LaserShooting")]
    public static void ShootPostFix(ItemGunLaser __instance) {
        var manager = __instance.itemGun.GetComponent<WeaponUpgradeManager>();
        // Lasers without a manager or without a semiLaser are left alone; UpdateCollider's return
        // value is unused here.
        if (manager == null || !__instance.semiLaser) return;
        var collider = __instance.semiLaser.hurtCollider;
        manager.UpdateCollider(collider);
    }
}
