/*
 * Adds the held item's weapon upgrades to the upgrade counts that StatsUI.Fetch works with. The
 * transpiler passes every instruction of Fetch through unchanged and inserts a delegate right
 * after each call to StatsManager.FetchPlayerUpgrades. The delegate takes the dictionary that call
 * returned and writes a "Weapon <name>" entry for each nonzero upgrade on the grabbed object's
 * WeaponUpgradeManager.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Reflection.Emit;

namespace WeaponUpgrades
{
  [HarmonyPatch(typeof(StatsUI))]
  public class StatsUIPatch
  {
    [HarmonyTranspiler]
    [HarmonyPatch(nameof(StatsUI.Fetch))]
    public static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
    {
      foreach (CodeInstruction instruction in instructions)
      {
        yield return instruction;

        // The delegate goes after the call so that the returned dictionary is its argument;
        // returning the same map leaves the stack as Fetch expects.
        if (instruction.Calls(AccessTools.Method(typeof(StatsManager), "FetchPlayerUpgrades")))
        {
          yield return Transpilers.EmitDelegate<System.Func<Dictionary<string, int>, Dictionary<string, int>>>(map =>
          {
            var curItem = PlayerController.instance.physGrabObject;
            if (curItem == null)
              return map;

            if (curItem.TryGetComponent(out WeaponUpgradeManager mgr))
            {
              foreach (DroneUpgrade.UpgradeType type in System.Enum.GetValues(typeof(DroneUpgrade.UpgradeType)))
              {
                if (!mgr.upgrades.ContainsKey(type))
                  continue;

                if (mgr.upgrades[type] == 0)
                  continue;

                var key = "Weapon " + DroneUpgrade.UpgradeName(type);

                // An existing key is overwritten with the item's count, not summed.
                if (!map.TryAdd(key, mgr.upgrades[type]))
                  map[key] = mgr.upgrades[type];
              }
            }

            return map;
          });
        }
      }
    }
  }
}
