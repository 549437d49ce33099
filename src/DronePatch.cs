/*
 * Empty Harmony patch class targeting ItemDrone that defines no patch methods.
 */
using HarmonyLib;

namespace WeaponUpgrades; 

[HarmonyPatch(typeof(ItemDrone))]
public class DronePatch {}
