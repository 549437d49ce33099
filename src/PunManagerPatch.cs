/*
 * Resets PunManagerItemSpawnPatch's spawn tracking after the one-parameter
 * TruckPopulateItemVolumes overload runs, so weapon indices start again from 0.
 */
using System.Linq;
using System.Reflection;
using HarmonyLib;

namespace WeaponUpgrades; 

[HarmonyPatch(typeof(PunManager))]
public class PunManagerPatch {

    /// <summary>
    /// Picks the overload by name and a single parameter; First throws if none exists.
    /// </summary>
    private static MethodBase TargetMethod() {
        return typeof(PunManager).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
            .First(
                method => method.Name == "TruckPopulateItemVolumes" && method.GetParameters().Length == 1
            );
    }
    
    [HarmonyPostfix]
    [HarmonyPatch]
    public static void TruckPopulateItemVolumesPostfix(PunManager __instance, object[] __args) {
        WeaponUpgrades.Logger.LogInfo("Applying saved weapon upgrades...");
        PunManagerItemSpawnPatch.ResetSpawn();
    }
}
