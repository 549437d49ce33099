using System;
using System.IO;
using System.Linq;
using UnityEngine;
using WeaponUpgrades;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The plugin as the Chainloader loads it, once, and a new game for each test, as example/ starts it.
/// </summary>
public abstract class GameTest
{
  protected const string Gun = "Item Gun Handgun";
  protected const string Laser = "Item Gun Laser";
  protected const string Melee = "Item Melee Sword";
  protected const string Cart = "Item Cart Small";
  protected const string DamageDrone = "Item DamageUpgradeDrone";
  protected static readonly string LoadLog;

  static GameTest()
  {
    LoadLog = Log(Host.LoadPlugins);
  }

  protected GameTest()
  {
    Host.NewGame();
  }

  protected static string Log(Action action)
  {
    var output = Console.Out;
    var log = new StringWriter();
    Console.SetOut(log);
    try
    {
      action();
    }
    finally
    {
      Console.SetOut(output);
    }
    return log.ToString();
  }

  /// <summary>
  /// Buys the items and starts a level, in which the truck spawns them.
  /// </summary>
  protected static void BuyAndPlay(params string[] items)
  {
    foreach (var item in items) StatsManager.instance.ItemPurchase(item);
    Host.Level();
  }

  protected static WeaponUpgradeManager Weapon(string itemName) => Host.Spawned<WeaponUpgradeManager>(itemName).Single();

  protected static void Upgrade(WeaponUpgradeManager weapon, DroneUpgrade.UpgradeType type, int times = 1)
  {
    for (var i = 0; i < times; i++) StatsManagerPatch.AddUpgrade(weapon, type);
  }
}
