/*
 * Tracks the upgrades applied to one networked item and applies them to its battery and its hurt
 * colliders. Start caches the PhotonView and battery, then in a room asks every client to report
 * back to the master client. Once each player in PhotonNetwork.PlayerList has reported, the master
 * runs FinaliseHost, which pushes the config values and registers the item. Offline, FinaliseHost
 * runs at once. Upgrade changes go through RPCs to all clients, or are called directly when not in
 * a room.
 */
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.VisualScripting;
using UnityEngine;

namespace WeaponUpgrades
{
  public class WeaponUpgradeManager : MonoBehaviour
  {
    public int lastColliderPlayerDamage;
    public int lastColliderEnemyDamage;
    /// <summary>
    /// Base bar count read at Start, or -1 when the object has no ItemBattery; battery upgrades are
    /// always added to this base, never to the current value.
    /// </summary>
    public int batteryBars;
    private PhotonView photonView;
    private ItemBattery _battery;
    public HurtCollider lastCollider = null;
    public Dictionary<DroneUpgrade.UpgradeType, int> upgrades = new();
    private List<Player> players = new();

    public int damageFactor;
    public int batteryBarIncrease;
    public int lifestealAmount;

    void Start()
    {
      photonView = GetComponent<PhotonView>();
      _battery = GetComponent<ItemBattery>();

      if (_battery != null)
        batteryBars = _battery.batteryBars;
      else
      {
        batteryBars = -1;
      }

      // Refreshed before the RPC below so the PunRPC methods on this component are found.
      photonView.RefreshRpcMonoBehaviourCache();

      if (PhotonNetwork.InRoom)
      {
        photonView.RPC("SendPlayerConnected", RpcTarget.All);
      }
      else
      {
        FinaliseHost();
      }
    }

    [PunRPC]
    public void SendPlayerConnected(PhotonMessageInfo info)
    {
      // send we received this
      photonView.RPC("ReportPlayerConnected", RpcTarget.MasterClient);
    }

    [PunRPC]
    public void ReportPlayerConnected(PhotonMessageInfo info)
    {
      // Duplicate reports are ignored so each sender is counted once.
      if (players.Contains(info.Sender))
        return;

      players.Add(info.Sender);
      WaitForPlayersConnected();
    }

    public void WaitForPlayersConnected()
    {
      // Finalisation waits until every player currently in the room has replied; a later reply
      // triggers the check again.
      if (PhotonNetwork.PlayerList.Any(player => !players.Contains(player)))
      {
        // there is a player who didn't respond yet
        return;
      }

      // all players responded

      FinaliseHost();
    }

    public void FinaliseHost()
    {
      SyncConfig();

      PunManagerItemSpawnPatch.RegisterForUpgrades(this.gameObject);
    }

    public void SyncConfig()
    {
      // Only the master client or a singleplayer game pushes config values.
      if (!SemiFunc.IsMasterClientOrSingleplayer())
      {
        return;
      }

      // AllBuffered also delivers the values to players who join later.
      if (PhotonNetwork.InRoom)
        photonView.RPC("PunSyncConfig", RpcTarget.AllBuffered, WeaponUpgrades.DamageUpgradeFactor.Value, WeaponUpgrades.BatteryUpgradeBarIncrease.Value, WeaponUpgrades.LifestealUpgradeEffectiveness.Value);
      else
        PunSyncConfig(WeaponUpgrades.DamageUpgradeFactor.Value, WeaponUpgrades.BatteryUpgradeBarIncrease.Value, WeaponUpgrades.LifestealUpgradeEffectiveness.Value);
    }

    [PunRPC]
    public void PunSyncConfig(int damageIncrease, int batteryPointIncrease, int lifestealAmount)
    {
      this.damageFactor = damageIncrease;
      this.batteryBarIncrease = batteryPointIncrease;
      this.lifestealAmount = lifestealAmount;
    }

    /// <summary>
    /// Both upgrade paths change the count on every client; a battery change also recomputes the
    /// bars from the cached base.
    /// </summary>
    public void AddUpgrade(DroneUpgrade.UpgradeType type)
    {
      if (PhotonNetwork.InRoom)
        photonView.RPC("PunAddUpgrade", RpcTarget.All, type);
      else
        PunAddUpgrade(type);
    }

    [PunRPC]
    public void PunAddUpgrade(DroneUpgrade.UpgradeType type)
    {
      WeaponUpgrades.Logger.LogInfo("Added " + DroneUpgrade.UpgradeName(type) + " upgrade to item: " + this.name);

      if (!upgrades.TryAdd(type, 1))
        upgrades[type]++;

      if (type == DroneUpgrade.UpgradeType.BATTERY)
      {
        RecalculateBattery(upgrades[DroneUpgrade.UpgradeType.BATTERY]);
      }
    }

    public void SetUpgrade(DroneUpgrade.UpgradeType type, int count)
    {
      if (PhotonNetwork.InRoom)
        photonView.RPC("PunSetUpgrade", RpcTarget.All, type, count);
      else
        PunSetUpgrade(type, count);
    }

    [PunRPC]
    public void PunSetUpgrade(DroneUpgrade.UpgradeType type, int count)
    {
      WeaponUpgrades.Logger.LogInfo("Applied " + count + "x " + DroneUpgrade.UpgradeName(type) + " upgrades to item: " + this.name);

      // Sets the count absolutely, unlike PunAddUpgrade, which increments it or starts it at 1.
      if (!upgrades.TryAdd(type, count))
        upgrades[type] = count;

      if (type == DroneUpgrade.UpgradeType.BATTERY)
      {
        RecalculateBattery(count);
      }
    }

    /// <summary>
    /// Recomputes from the cached base, e.g. base 6, increase 2, 3 upgrades gives 12 bars.
    /// batteryBarIncrease is 0 until PunSyncConfig has run.
    /// </summary>
    private void RecalculateBattery(int upgradeCount)
    {
      if (batteryBars == -1)
        return; // no battery, dont add upgrade

      _battery.batteryBars = batteryBars + (batteryBarIncrease * upgradeCount);
      _battery.TryVisualUpdate();
    }

    /// <summary>
    /// Base damage is cached only when a different collider arrives, so repeated calls on the same
    /// collider scale from the original values instead of compounding.
    /// </summary>
    public HurtCollider UpdateCollider(HurtCollider collider)
    {
      if(collider != lastCollider)
      {
        lastCollider = collider;
        lastColliderPlayerDamage = collider.playerDamage;
        lastColliderEnemyDamage = collider.enemyDamage;

        var lsc = collider.GetComponent<HurtColliderLifeSteal>();
        if(lsc != null)
        {
          var lastLs = lastCollider.GetComponent<HurtColliderLifeSteal>();

          if (lastLs == null)
            lastLs = lastCollider.AddComponent<HurtColliderLifeSteal>();

          lastLs.lifeStealAmount = lsc.lifeStealAmount;
        }
      }

      if (upgrades.TryGetValue(DroneUpgrade.UpgradeType.LIFESTEAL, out int lifeSteals))
      {
        var lsc = collider.GetComponent<HurtColliderLifeSteal>();

        if (lsc == null)
        {
          lsc = collider.AddComponent<HurtColliderLifeSteal>();
        }

        // Percentage per upgrade times the count, e.g. 2 upgrades at 3 percent gives 0.06.
        lsc.lifeStealAmount = lifeSteals * ((float)lifestealAmount / 100);
      }

      if (upgrades.TryGetValue(DroneUpgrade.UpgradeType.DAMAGE, out int damageInc))
      {
        // Additive scaling rounded up, e.g. base 10, factor 25, 1 upgrade gives 12.5, so 13; 2
        // upgrades give 15.
        collider.enemyDamage =(int)Math.Ceiling(lastColliderEnemyDamage * (1 + (((float)damageFactor / 100) * damageInc)));
        collider.playerDamage = (int)Math.Ceiling(lastColliderPlayerDamage * (1 + (((float)damageFactor / 100) * damageInc)));
      }

      return collider;
    }
  }
}
