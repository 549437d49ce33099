/*
 * Plugin entry point that binds the upgrade config entries, exposes a static instance and logger,
 * and applies all Harmony patches in the assembly. Awake binds the damage, battery and lifesteal
 * settings into static ConfigEntry fields that other code reads through .Value, sets Instance,
 * keeps the plugin object out of the scene hierarchy and patches. Code that reads the static
 * members depends on Awake having run first.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using UnityEngine;

namespace WeaponUpgrades;

[BepInPlugin("dorbevel.WeaponUpgrades", "WeaponUpgrades", "1.0")]
[BepInDependency("REPOLib")]
public class WeaponUpgrades : BaseUnityPlugin
{
  public static ConfigEntry<bool> DamageUpgradeEnabled;
  public static ConfigEntry<int> DamageUpgradeFactor;
  public static ConfigEntry<float> DamageCostFactor;
  public static ConfigEntry<float> DamageCostIncreaseMultiplier;
  public static ConfigEntry<bool> BatteryUpgradeEnabled;
  public static ConfigEntry<int> BatteryUpgradeBarIncrease;
  public static ConfigEntry<float> BatteryCostFactor;
  public static ConfigEntry<float> BatteryCostIncreaseMultiplier;
  public static ConfigEntry<bool> LifestealUpgradeEnabled;
  public static ConfigEntry<int> LifestealUpgradeEffectiveness;
  public static ConfigEntry<float> LifestealCostFactor;
  public static ConfigEntry<float> LifestealCostIncreaseMultiplier;

  internal static WeaponUpgrades Instance { get; private set; } = null!;
  /// <summary>
  /// Static access to the plugin's BepInEx logger, which throws until Instance is assigned in
  /// Awake.
  /// </summary>
  public static new BepInEx.Logging.ManualLogSource Logger => Instance._logger;

  private BepInEx.Logging.ManualLogSource _logger => base.Logger;
  internal Harmony Harmony { get; set; }

  private void Awake()
  {
    // Each Bind call uses section, key, default value and optional description, and returns the
    // value from the config file when one is already stored there.
    DamageUpgradeEnabled = Config.Bind("Damage Upgrade", "Enabled", true, "Will not spawn in the shop if disabled.");
    DamageUpgradeFactor = Config.Bind("Damage Upgrade", "Damage increase", 25, "The percent increase in damage, for each upgrade applied. Stacks additively.");
    DamageCostFactor = Config.Bind("Damage Upgrade", "Base cost multiplier", 1f);
    DamageCostIncreaseMultiplier = Config.Bind("Damage Upgrade", "Cost increase multiplier", 0.15f, "The amount to increase the cost by each time an upgrade is used. Set to 0 to disable.");

    BatteryUpgradeEnabled = Config.Bind("Battery Upgrade", "Enabled", true, "Will not spawn in the shop if disabled.");
    BatteryUpgradeBarIncrease = Config.Bind("Battery Upgrade", "Battery bar increase", 2, "The number of battery bars to add for each upgrade applied.");
    BatteryCostFactor = Config.Bind("Battery Upgrade", "Base cost multiplier", 1f);
    BatteryCostIncreaseMultiplier = Config.Bind("Battery Upgrade", "Cost increase multiplier", 0.15f, "The amount to increase the cost by each time an upgrade is used. Set to 0 to disable.");

    LifestealUpgradeEnabled = Config.Bind("Lifesteal Upgrade", "Enabled", true, "Will not spawn in the shop if disabled.");
    LifestealUpgradeEffectiveness = Config.Bind("Lifesteal Upgrade", "Lifesteal effectiveness", 3, "The lifesteal percentage, for each upgrade applied. Stacks additively.");
    LifestealCostFactor = Config.Bind("Lifesteal Upgrade", "Base cost multiplier", 1f);
    LifestealCostIncreaseMultiplier = Config.Bind("Lifesteal Upgrade", "Cost increase multiplier", 0.15f, "The amount to increase the cost by each time an upgrade is used. Set to 0 to disable.");
    
    // Instance is set before Patch and the log call, since the static Logger reads through it.
    Instance = this;
    base.gameObject.transform.parent = null;
    // Detaching from the parent and hiding the object keep the plugin out of the saved scene.
    base.gameObject.hideFlags = HideFlags.HideAndDontSave;
    Patch();

    Logger.LogInfo($"{Info.Metadata.GUID} v{Info.Metadata.Version} has loaded!");
  }

  internal void Patch()
  {
    // Created only once, so calling Patch again reuses the same Harmony id, which is the plugin
    // GUID.
    Harmony ??= new Harmony(Info.Metadata.GUID);
    Harmony.PatchAll();
  }

  internal void Unpatch()
  {
    // Does nothing if Patch never ran.
    Harmony?.UnpatchSelf();
  }

  private void Update()
  {
  }
}
