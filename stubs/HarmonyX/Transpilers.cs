// Stand-in for the two members of HarmonyX that Lib.Harmony lacks: Transpilers.EmitDelegate and
// Harmony.UnpatchSelf. They lie in the global namespace, so Transpilers is found before
// HarmonyLib.Transpilers, and both hand on to Lib.Harmony.
using System;
using HarmonyLib;

public static class Transpilers
{
  public static CodeInstruction EmitDelegate<T>(T action) where T : Delegate
  {
    return CodeInstruction.CallClosure(action);
  }
}

public static class HarmonyExtensions
{
  public static void UnpatchSelf(this Harmony harmony)
  {
    harmony.UnpatchAll(harmony.Id);
  }
}
