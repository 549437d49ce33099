/*
 * Checks the rules the jobs depend on, outside the drone flow. Save keys in
 * StatsManagerPatch.upgradesInfo have the form Type_id_name, and an upgrade reuses the id whose
 * entries match the weapon's current set. Only weapons spawned by the truck get a per-name index
 * that ties them to saved upgrades. Drone prices follow base × cost factor × (1 + increase
 * multiplier × uses of that type).
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WeaponUpgrades;
using Xunit;
using Plugin = WeaponUpgrades.WeaponUpgrades;
using UpgradeType = WeaponUpgrades.DroneUpgrade.UpgradeType;

/// <summary>
/// The rules that the jobs rest on: save keys, spawn indices and drone prices.
/// </summary>
public class RuleTests : GameTest
{
  [Fact]
  public void AddUpgradeKeysMatchTheUpgradeSetOrStartANewId()
  {
    var info = StatsManagerPatch.upgradesInfo;
    info["Damage_0_Gun"] = 1;
    info["Damage_2_Gun"] = 1;
    info["Battery_2_Gun"] = 1;
    // Id 2 holds exactly damage 1 and battery 1, matching the weapon's set, so its damage entry
    // rises to 2.
    StatsManagerPatch.AddUpgrade("Gun", new() { [UpgradeType.DAMAGE] = 1, [UpgradeType.BATTERY] = 1 }, UpgradeType.DAMAGE);
    Assert.Equal(2, info["Damage_2_Gun"]);
    // Id 0 holds only damage 1, so the lifesteal upgrade joins it as Lifesteal_0_Gun.
    StatsManagerPatch.AddUpgrade("Gun", new() { [UpgradeType.DAMAGE] = 1 }, UpgradeType.LIFESTEAL);
    Assert.Equal(1, info["Lifesteal_0_Gun"]);
    // No id now holds battery 1 alone, because id 2 has damage 2. The upgrade therefore starts a
    // new id, 3.
    StatsManagerPatch.AddUpgrade("Gun", new() { [UpgradeType.BATTERY] = 1 }, UpgradeType.DAMAGE);
    Assert.Equal(1, info["Damage_3_Gun"]);
    StatsManagerPatch.AddUpgrade("Sword", new(), UpgradeType.DAMAGE);
    Assert.Equal(1, info["Damage_0_Sword"]);
    // Six keys: two for id 0, two for id 2, Damage_3_Gun and Damage_0_Sword.
    Assert.Equal(6, info.Count);
  }

  [Fact]
  public void OnlySpawnedWeaponsGetAnIndexPerName()
  {
    StatsManagerPatch.upgradesInfo["Damage_1_" + Gun] = 1;
    BuyAndPlay(Gun, Gun);
    // A gun instantiated directly, outside the truck spawn, gets no index.
    Object.Instantiate(StatsManager.instance.itemDictionary[Gun].prefab.Prefab, new Vector3(), Quaternion.identity);
    Host.Frames(2, 0);

    var guns = Host.Spawned<WeaponUpgradeManager>(Gun + "(Clone)").Concat(Host.Spawned<WeaponUpgradeManager>(Gun));
    Assert.Equal(3, guns.Count());
    // Only the two truck guns are indexed, as 0 and 1. Only index 1 picks up the seeded damage
    // level.
    Assert.Equal([0, 1], PunManagerItemSpawnPatch.weapons.Values.Order());
    var second = PunManagerItemSpawnPatch.weapons.Single(weapon => weapon.Value == 1).Key;
    Assert.All(guns, gun => Assert.Equal(gun == second ? 1 : 0, gun.upgrades.GetValueOrDefault(UpgradeType.DAMAGE)));
  }

  [Fact]
  public void DroneCostUsesTheSettingsAndUseCountOfItsOwnType()
  {
    var settings = new[] { Plugin.DamageCostFactor, Plugin.DamageCostIncreaseMultiplier, Plugin.BatteryCostFactor, Plugin.BatteryCostIncreaseMultiplier, Plugin.LifestealCostFactor, Plugin.LifestealCostIncreaseMultiplier };
    float[] values = [2, 0.5f, 3, 0.25f, 4, 0.1f];
    for (var i = 0; i < settings.Length; i++) settings[i].Value = values[i];
    try
    {
      StatsManagerPatch.upgradeCounts["Damage"] = 2;
      StatsManagerPatch.upgradeCounts["Battery"] = 4;
      // Damage: 1000 × 2 × (1 + 0.5 × 2) = 4000. Battery: 1000 × 3 × (1 + 0.25 × 4) = 6000.
      // Lifesteal has no uses: 1000 × 4 = 4000.
      Assert.Equal(4000, DroneUpgrade.Cost(UpgradeType.DAMAGE, 1000), 0.01);
      Assert.Equal(6000, DroneUpgrade.Cost(UpgradeType.BATTERY, 1000), 0.01);
      Assert.Equal(4000, DroneUpgrade.Cost(UpgradeType.LIFESTEAL, 1000), 0.01);
      // An item that is not a drone keeps its base price.
      Assert.Equal(1000, DroneUpgrade.Cost(1000, StatsManager.instance.itemDictionary[Gun]));
    }
    finally
    {
      // Even slots are cost factors and go back to 1; odd slots are increase multipliers and go
      // back to 0.15.
      for (var i = 0; i < settings.Length; i++) settings[i].Value = i % 2 == 0 ? 1 : 0.15f;
    }
  }
}
