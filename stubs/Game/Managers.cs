// Stand-in for the host game's managers: the shop, the stats that the save keeps, the stats UI,
// the truck that spawns the purchased items at the start of a level, and SemiFunc's checks.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Photon.Pun;
using UnityEngine;

public static class SemiFunc
{
  public static bool IsMasterClientOrSingleplayer() => !PhotonNetwork.InRoom || PhotonNetwork.IsMasterClient;

  public static bool RunIsShop() => ShopManager.instance;
}

public class ShopManager : MonoBehaviour
{
  public static ShopManager instance;
  public float itemValueMultiplier = 1;
  public int totalCurrency = 100000;
  public List<Item> potentialItems = new();

  private void Awake()
  {
    instance = this;
  }

  private void Start()
  {
    GetAllItemsFromStatsManager();
  }

  public void GetAllItemsFromStatsManager()
  {
    IEnumerable<Item> items = StatsManager.instance.itemDictionary.Values;
    foreach (Item item in items)
    {
      if (item.value * itemValueMultiplier <= totalCurrency) potentialItems.Add(item);
    }
  }
}

public class StatsManager : MonoBehaviour
{
  public static StatsManager instance;
  public Dictionary<string, int> itemsPurchased = new();
  public Dictionary<string, int> playerUpgradeHealth = new();
  public Dictionary<string, Item> itemDictionary = new();
  public Dictionary<string, Dictionary<string, int>> dictionaryOfDictionaries = new();

  private void Awake()
  {
    instance = this;
  }

  private void Start()
  {
    dictionaryOfDictionaries.Add("itemsPurchased", itemsPurchased);
    dictionaryOfDictionaries.Add("playerUpgradeHealth", playerUpgradeHealth);
    Content.RegisterGameItems();
  }

  public void ItemPurchase(string itemName)
  {
    itemsPurchased[itemName] = itemsPurchased.GetValueOrDefault(itemName) + 1;
  }

  public Dictionary<string, int> FetchPlayerUpgrades(string playerID)
  {
    return new Dictionary<string, int> { ["Health"] = playerUpgradeHealth.GetValueOrDefault(playerID) };
  }

  public void SaveGame(string path)
  {
    File.WriteAllText(path, JsonSerializer.Serialize(dictionaryOfDictionaries));
  }

  /// <summary>
  /// Reads a save back into the dictionaries that dictionaryOfDictionaries holds now.
  /// </summary>
  public void LoadGame(string path)
  {
    var saved = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, int>>>(File.ReadAllText(path));
    foreach (var (key, dictionary) in dictionaryOfDictionaries)
    {
      dictionary.Clear();
      foreach (var (entry, value) in saved.GetValueOrDefault(key, new())) dictionary[entry] = value;
    }
  }
}

public class StatsUI : MonoBehaviour
{
  public string text;

  public void Fetch()
  {
    text = "";
    foreach (var upgrade in StatsManager.instance.FetchPlayerUpgrades(PlayerAvatar.instance.name))
    {
      text += upgrade.Key + ": " + upgrade.Value + "\n";
    }
  }
}

public class PunManager : MonoBehaviour
{
  public static PunManager instance;
  private readonly List<Item> spawnQueue = new();
  private Vector3 truckPosition;

  private void Awake()
  {
    instance = this;
  }

  /// <summary>
  /// Queues one spawn at the truck for each purchased item; they spawn on the next frame.
  /// </summary>
  public void TruckPopulateItemVolumes(Vector3 position)
  {
    truckPosition = position;
    foreach (var (itemName, count) in StatsManager.instance.itemsPurchased)
    {
      for (var i = 0; i < count; i++) spawnQueue.Add(StatsManager.instance.itemDictionary[itemName]);
    }
  }

  private void Update()
  {
    foreach (var item in spawnQueue) ItemSpawnApply(item);
    spawnQueue.Clear();
  }

  public void ItemSpawnApply(Item item)
  {
    GameObject spawned = Instantiate(item.prefab.Prefab, truckPosition, Quaternion.identity);
    spawned.name = item.name;
  }
}
