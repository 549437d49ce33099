// The start: the host's part. It starts the game stand-in, loads the plugin through the Chainloader
// and the drone items through REPOLib, then plays one short round as a player would.
using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using REPOLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public static class Host
{
  private static readonly string PluginFolder = AppContext.BaseDirectory;

  public static void LoadPlugins()
  {
    Chainloader.LoadPlugins(PluginFolder);
  }

  /// <summary>
  /// Starts a new game: the game's managers and the local player, kept across levels, and the
  /// items of the game and of the plugins.
  /// </summary>
  public static void NewGame()
  {
    if (StatsManager.instance) Object.Destroy(StatsManager.instance.gameObject);
    if (PlayerAvatar.instance) Object.Destroy(PlayerAvatar.instance.gameObject);
    SceneManager.LoadScene("Main Menu");
    var game = new GameObject("Game");
    Object.DontDestroyOnLoad(game);
    game.AddComponent<StatsManager>();
    game.AddComponent<PunManager>();
    game.AddComponent<StatsUI>();
    var player = new GameObject("Player");
    Object.DontDestroyOnLoad(player);
    player.AddComponent<PlayerHealth>();
    player.AddComponent<PlayerAvatar>();
    player.AddComponent<PlayerController>();
    Time.RunFrame(0);
    BundleLoader.LoadBundles(PluginFolder);
  }

  /// <summary>
  /// Loads the shop level; its ShopManager picks the items it can afford, which are put on display.
  /// </summary>
  public static ShopManager Shop(int currency)
  {
    SceneManager.LoadScene("Shop");
    var shop = new GameObject("Shop").AddComponent<ShopManager>();
    shop.totalCurrency = currency;
    Time.RunFrame(0);
    foreach (var item in shop.potentialItems) Object.Instantiate(item.prefab.Prefab, new Vector3(), Quaternion.identity);
    Time.RunFrame(0);
    return shop;
  }

  /// <summary>
  /// Loads a level: the truck spawns the purchased items, which then start.
  /// </summary>
  public static void Level()
  {
    SceneManager.LoadScene("Level");
    PunManager.instance.TruckPopulateItemVolumes(new Vector3(10, 0, 0));
    Frames(3, 0);
  }

  public static void Frames(int count, float deltaTime)
  {
    for (var i = 0; i < count; i++) Time.RunFrame(deltaTime);
  }

  public static T[] Spawned<T>(string itemName) where T : Component
  {
    return Object.FindObjectsOfType<T>().Where(component => component.name == itemName).ToArray();
  }
}

public static class Program
{
  public static void Main()
  {
    Host.LoadPlugins();
    Host.NewGame();

    Console.WriteLine("== The shop");
    Host.Shop(100000);
    foreach (var attributes in Object.FindObjectsOfType<ItemAttributes>()) Console.WriteLine($"{attributes.item.name}: {attributes.value}");

    Console.WriteLine("== Buying a gun and a damage drone");
    StatsManager.instance.ItemPurchase("Item Gun Handgun");
    StatsManager.instance.ItemPurchase("Item DamageUpgradeDrone");

    Console.WriteLine("== A level: the truck spawns them, and the drone's magnet holds the gun");
    Host.Level();
    var gun = Host.Spawned<ItemGun>("Item Gun Handgun").Single();
    Host.Spawned<ItemDrone>("Item DamageUpgradeDrone").Single().magnetTargetPhysGrabObject = gun.GetComponent<PhysGrabObject>();
    Host.Frames(25, 0.1f);

    Console.WriteLine("== A shot at an enemy");
    var enemy = new GameObject("Enemy").AddComponent<Enemy>();
    Console.WriteLine($"Enemy health: {enemy.health}");
    gun.Shoot();
    Host.Frames(1, 0.1f);
    Console.WriteLine($"Enemy health: {enemy.health}");

    Console.WriteLine("== The stats UI, holding the gun");
    PlayerController.instance.physGrabObject = gun.gameObject;
    var statsUI = StatsManager.instance.GetComponent<StatsUI>();
    statsUI.Fetch();
    Console.Write(statsUI.text);

    Console.WriteLine("== Saving, then a new game that loads the save");
    var save = Path.Combine(Path.GetTempPath(), "WeaponUpgrades.example.save");
    StatsManager.instance.SaveGame(save);
    Host.NewGame();
    StatsManager.instance.LoadGame(save);
    Host.Level();
    var loaded = Host.Spawned<WeaponUpgrades.WeaponUpgradeManager>("Item Gun Handgun").Single();
    Console.WriteLine($"{loaded.name}: " + string.Join(", ", loaded.upgrades.Select(upgrade => $"{upgrade.Key} {upgrade.Value}")));
  }
}
