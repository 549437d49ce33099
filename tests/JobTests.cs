/*
 * Runs each job of the mod end to end through the GameTest base. Each test buys items and starts a
 * level so the truck spawns them. It then upgrades weapons, either with drones or directly through
 * StatsManagerPatch.AddUpgrade, and checks what the host sees. The static dictionaries
 * StatsManagerPatch.upgradesInfo, StatsManagerPatch.upgradeCounts and
 * PunManagerItemSpawnPatch.weapons link spawning, saving, pricing and the stats UI, so tests read
 * or seed them directly. Tests that change a plugin setting or create a Photon room undo it in a
 * finally block, because that state would otherwise leak into later tests.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using WeaponUpgrades;
using Xunit;
using Plugin = WeaponUpgrades.WeaponUpgrades;
using UpgradeType = WeaponUpgrades.DroneUpgrade.UpgradeType;

/// <summary>
/// One test for each job of the mod, through the plugin as loaded and the game as the host plays it.
/// </summary>
public class JobTests : GameTest
{
  [Fact]
  public void PluginLoadsWithDefaultSettingsAndEveryPatch()
  {
    Assert.Contains("dorbevel.WeaponUpgrades v1.0 has loaded!", LoadLog);
    // Reads every public static field of the plugin through its Value property, so the expected
    // list pairs each upgrade type with its enabled flag, effect amount, cost factor and cost
    // increase multiplier.
    var settings = typeof(Plugin).GetFields(BindingFlags.Public | BindingFlags.Static).Select(field => field.GetValue(null));
    var values = settings.Select(setting => setting.GetType().GetProperty("Value").GetValue(setting));
    Assert.Equal([true, 25, 1f, 0.15f, true, 2, 1f, 0.15f, true, 3, 1f, 0.15f], values);
    // Sorting the patched method names makes the comparison independent of the order in which
    // Harmony applied the patches.
    var patched = Harmony.GetAllPatchedMethods().Select(method => method.DeclaringType.Name + "." + method.Name).Order();
    Assert.Equal(["HurtCollider.EnemyHurt", "ItemAttributes.GetValue", "ItemBattery.TryVisualUpdate", "ItemGun.ShootBulletRPC", "ItemGun.Start",
      "ItemGunLaser.LaserShooting", "ItemMelee.Start", "ItemMelee.StateSwinging", "PunManager.ItemSpawnApply", "PunManager.TruckPopulateItemVolumes",
      "ShopManager.GetAllItemsFromStatsManager", "StatsManager.Start", "StatsUI.Fetch"], patched);
  }

  [Fact]
  public void DroneHoldingAWeaponForTwoSecondsUpgradesIt()
  {
    // Two drones of the same type test that each one adds its own upgrade. The cart gives the
    // drones a target that is not a weapon.
    BuyAndPlay(Gun, Cart, DamageDrone, DamageDrone);
    var gun = Weapon(Gun);
    var drones = Host.Spawned<ItemDrone>(DamageDrone);
    // Holding the cart first shows that a non-weapon target gives no upgrade.
    foreach (var drone in drones) drone.magnetTargetPhysGrabObject = Host.Spawned<PhysGrabObject>(Cart).Single();
    Host.Frames(3, 1);
    foreach (var drone in drones) drone.magnetTargetPhysGrabObject = gun.GetComponent<PhysGrabObject>();
    Host.Frames(2, 1);
    // Partway through the hold on the gun, nothing has been applied and both drones still count as
    // purchased.
    Assert.Empty(gun.upgrades);
    Assert.Equal(2, StatsManager.instance.itemsPurchased[DamageDrone]);

    Host.Frames(1, 0.5f);
    // Each drone adds one level under save key id 0 and raises the damage use count that drone
    // prices depend on. The drones are then consumed: the purchase entry is removed, the Unity
    // objects test false once destroyed, and one particle effect is left at each drone's position.
    Assert.Equal(2, gun.upgrades[UpgradeType.DAMAGE]);
    Assert.Equal(2, StatsManagerPatch.upgradesInfo["Damage_0_" + Gun]);
    Assert.Equal(2, StatsManagerPatch.upgradeCounts["Damage"]);
    Assert.False(StatsManager.instance.itemsPurchased.ContainsKey(DamageDrone));
    Assert.All(drones, drone => Assert.False(drone));
    var effects = Object.FindObjectsOfType<Transform>().Where(transform => transform.name == "Particle Effects(Clone)");
    Assert.Equal([drones[0].transform.position, drones[1].transform.position], effects.Select(effect => effect.position));
  }

  [Fact]
  public void DamageUpgradesScaleBulletsSwingsAndTheLaser()
  {
    BuyAndPlay(Gun, Melee, Laser);
    // Two damage levels on each weapon type: one hit from any of them takes 15 off the enemy, so
    // health steps 100, 85, 70, 55.
    foreach (var name in new[] { Gun, Melee, Laser }) Upgrade(Weapon(name), UpgradeType.DAMAGE, 2);
    var enemy = new GameObject("Enemy").AddComponent<Enemy>();

    Weapon(Gun).GetComponent<ItemGun>().Shoot();
    Host.Frames(1, 0.1f);
    Assert.Equal(85, enemy.health);

    var melee = Weapon(Melee).GetComponent<ItemMelee>();
    melee.swinging = true;
    Host.Frames(2, 0.1f);
    melee.swinging = false;
    Assert.Equal(70, enemy.health);
    // The melee hurt collider carries the scaled damage for both enemies and players.
    Assert.Equal((15, 15), (melee.hurtCollider.enemyDamage, melee.hurtCollider.playerDamage));

    Weapon(Laser).GetComponent<ItemGunLaser>().firing = true;
    Host.Frames(2, 0.1f);
    Assert.Equal(55, enemy.health);
  }

  [Fact]
  public void BatteryUpgradesAddBarsAndRedrawOnEveryClient()
  {
    BuyAndPlay(Gun, Melee);
    Upgrade(Weapon(Gun), UpgradeType.BATTERY, 2);
    // Each battery level adds the default 2 bars: 6 + 2 × 2 = 10, and the battery UI shows the
    // same count.
    Assert.Equal(6 + 2 * 2, Weapon(Gun).GetComponent<ItemBattery>().batteryBars);
    Assert.Equal(10, BatteryUI.instance.bars);
    Upgrade(Weapon(Melee), UpgradeType.BATTERY);
    Assert.Equal(1, Weapon(Melee).upgrades[UpgradeType.BATTERY]);

    // The patched IL of TryVisualUpdate must not call IsMasterClientOrSingleplayer, so the bar
    // redraw is not limited to the master client.
    var redraw = PatchProcessor.GetCurrentInstructions(AccessTools.Method(typeof(ItemBattery), "TryVisualUpdate"));
    Assert.DoesNotContain(redraw, instruction => instruction.Calls(AccessTools.Method(typeof(SemiFunc), "IsMasterClientOrSingleplayer")));
  }

  [Fact]
  public void LifestealHealsThePlayerWhoseBulletHurtAnEnemy()
  {
    BuyAndPlay(Gun);
    Upgrade(Weapon(Gun), UpgradeType.LIFESTEAL);
    // Health is lowered first so that the heal from the hit can be seen.
    PlayerAvatar.instance.playerHealth.health = 50;
    var enemy = new GameObject("Enemy").AddComponent<Enemy>();
    Weapon(Gun).GetComponent<ItemGun>().Shoot();
    Host.Frames(1, 0.1f);
    Assert.Equal(90, enemy.health);
    Assert.Equal(51, PlayerAvatar.instance.playerHealth.health);
  }

  [Fact]
  public void DronePricesRiseWithUseInTheShopAndOnDisplay()
  {
    BuyAndPlay(Gun);
    Upgrade(Weapon(Gun), UpgradeType.DAMAGE);
    // After one damage upgrade, the damage drone shows 2000 × (1 + 0.15 × 1) = 2300. The battery
    // drone keeps its 2000 and the gun keeps its own 3000.
    Host.Shop(100000);
    var shown = Object.FindObjectsOfType<ItemAttributes>().ToDictionary(attributes => attributes.item.name, attributes => attributes.value);
    Assert.Equal(2300, shown[DamageDrone], 0.01);
    Assert.Equal(2000, shown["Item BatteryUpgradeDrone"]);
    Assert.Equal(3000, shown[Gun]);

    // With 2200 the 2300 damage drone no longer fits, while the 2000 battery drone does.
    var items = Host.Shop(2200).potentialItems.Select(item => item.name);
    Assert.DoesNotContain(DamageDrone, items);
    Assert.Contains("Item BatteryUpgradeDrone", items);
  }

  [Fact]
  public void DisabledDroneTypesAreLeftOutOfTheShop()
  {
    // Plugin settings are static and shared by every test, so the finally block puts the default
    // back.
    Plugin.BatteryUpgradeEnabled.Value = false;
    try
    {
      var items = Host.Shop(100000).potentialItems.Select(item => item.name);
      Assert.DoesNotContain("Item BatteryUpgradeDrone", items);
      Assert.Contains(DamageDrone, items);
      Assert.Contains("Item LifestealUpgradeDrone", items);
    }
    finally
    {
      Plugin.BatteryUpgradeEnabled.Value = true;
    }
  }

  [Fact]
  public void SavedUpgradesComeBackOnTheWeaponInANewGame()
  {
    BuyAndPlay(Gun);
    Upgrade(Weapon(Gun), UpgradeType.DAMAGE, 2);
    Upgrade(Weapon(Gun), UpgradeType.BATTERY);
    // Saving to a file and loading it into a new game checks that the upgrades survive as saved
    // data rather than as live objects.
    var save = Path.GetTempFileName();
    StatsManager.instance.SaveGame(save);

    Host.NewGame();
    StatsManager.instance.LoadGame(save);
    var log = Log(Host.Level);
    Assert.Contains("Applying saved weapon upgrades...", log);
    Assert.Equal(2, Weapon(Gun).upgrades[UpgradeType.DAMAGE]);
    // 6 base bars plus 2 for the one restored battery level. The restored damage use count of 2
    // gives 2000 × (1 + 0.15 × 2) = 2600.
    Assert.Equal(8, Weapon(Gun).GetComponent<ItemBattery>().batteryBars);
    var enemy = new GameObject("Enemy").AddComponent<Enemy>();
    Weapon(Gun).GetComponent<ItemGun>().Shoot();
    Host.Frames(1, 0.1f);
    Assert.Equal(85, enemy.health);
    Assert.Equal(2600, DroneUpgrade.Cost(UpgradeType.DAMAGE, 2000), 0.01);
  }

  [Fact]
  public void StatsUIListsTheHeldWeaponsUpgrades()
  {
    BuyAndPlay(Gun, Cart);
    Upgrade(Weapon(Gun), UpgradeType.DAMAGE, 2);
    Upgrade(Weapon(Gun), UpgradeType.BATTERY);
    Upgrade(Weapon(Gun), UpgradeType.LIFESTEAL);
    var statsUI = StatsManager.instance.GetComponent<StatsUI>();

    // The stats UI lists upgrades only for the held object when it is an upgraded weapon. A held
    // cart, or nothing held, leaves just the base line.
    PlayerController.instance.physGrabObject = Weapon(Gun).gameObject;
    statsUI.Fetch();
    Assert.Equal("Health: 0\nWeapon Damage: 2\nWeapon Battery: 1\nWeapon Lifesteal: 1\n", statsUI.text);
    PlayerController.instance.physGrabObject = Host.Spawned<PhysGrabObject>(Cart).Single().gameObject;
    statsUI.Fetch();
    Assert.Equal("Health: 0\n", statsUI.text);
    PlayerController.instance.physGrabObject = null;
    statsUI.Fetch();
    Assert.Equal("Health: 0\n", statsUI.text);
  }

  [Fact]
  public void InARoomTheHandshakeSyncsSettingsAndUpgradesGoOutAsRpcs()
  {
    PhotonNetwork.CreateRoom("Room");
    try
    {
      // Seeding a saved battery level for spawn index 0 before the level makes the first spawned
      // gun start with 8 bars.
      StatsManagerPatch.upgradesInfo["Battery_0_" + Gun] = 1;
      BuyAndPlay(Gun, DamageDrone);
      var gun = Weapon(Gun);
      // The handshake hands the gun the default effect settings: damage factor 25, 2 bars per
      // battery level and lifesteal amount 3.
      Assert.Equal((25, 2, 3), (gun.damageFactor, gun.batteryBarIncrease, gun.lifestealAmount));
      Assert.Equal(8, gun.GetComponent<ItemBattery>().batteryBars);
      // Each client's Start broadcasts, so the master hears from a player more than once.
      gun.GetComponent<PhotonView>().RPC("SendPlayerConnected", RpcTarget.All);
      // A repeated connect message must not move the gun off its spawn index 0.
      Assert.Equal(0, PunManagerItemSpawnPatch.weapons[gun]);

      var drone = Host.Spawned<ItemDrone>(DamageDrone).Single();
      drone.magnetTargetPhysGrabObject = gun.GetComponent<PhysGrabObject>();
      // In a room the drone's upgrade still lands exactly once: one level, one save entry and a
      // single particle effect.
      Host.Frames(3, 1);
      Assert.Equal(1, gun.upgrades[UpgradeType.DAMAGE]);
      Assert.Equal(1, StatsManagerPatch.upgradesInfo["Damage_0_" + Gun]);
      Assert.False(drone);
      Assert.Single(Object.FindObjectsOfType<Transform>(), transform => transform.name == "Particle Effects(Clone)");
    }
    finally
    {
      // Leaving the room in finally keeps later tests out of networked mode.
      PhotonNetwork.LeaveRoom();
    }
  }
}
