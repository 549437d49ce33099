// Stand-in for Photon PUN, the game's networking: offline by default, or a room of one in which
// the local player is the master client. RPCs are delivered in this process to the clients that
// their target names.
using System;
using System.Linq;
using System.Reflection;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Realtime
{
  public class Player
  {
  }
}

namespace Photon.Pun
{
  public enum RpcTarget { All, Others, MasterClient, AllBuffered }

  [AttributeUsage(AttributeTargets.Method)]
  public class PunRPCAttribute : Attribute
  {
  }

  public struct PhotonMessageInfo
  {
    public Player Sender;
  }

  public static class PhotonNetwork
  {
    public static Player LocalPlayer { get; } = new();
    public static bool InRoom { get; private set; }
    public static bool IsMasterClient => InRoom;
    public static Player[] PlayerList => InRoom ? new[] { LocalPlayer } : Array.Empty<Player>();

    public static void CreateRoom(string roomName) => InRoom = true;

    public static void LeaveRoom() => InRoom = false;
  }

  public class PhotonView : MonoBehaviour
  {
    private MonoBehaviour[] rpcMonoBehaviours;

    public void RefreshRpcMonoBehaviourCache()
    {
      rpcMonoBehaviours = gameObject.components.OfType<MonoBehaviour>().ToArray();
    }

    /// <summary>
    /// Calls the [PunRPC] method of that name on the cached MonoBehaviours, once for each client
    /// that the target names: in a room of one, this client, unless the target is Others.
    /// </summary>
    public void RPC(string methodName, RpcTarget target, params object[] parameters)
    {
      if (rpcMonoBehaviours == null) RefreshRpcMonoBehaviourCache();
      var calls = rpcMonoBehaviours.SelectMany(behaviour => behaviour.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
        .Where(method => method.Name == methodName && method.IsDefined(typeof(PunRPCAttribute)))
        .Select(method => (behaviour, method))).ToList();
      if (calls.Count == 0) throw new MissingMethodException("No [PunRPC] method named " + methodName + " on " + name);
      if (target == RpcTarget.Others) return;
      foreach (var (behaviour, method) in calls)
      {
        var takesInfo = method.GetParameters().LastOrDefault()?.ParameterType == typeof(PhotonMessageInfo);
        var arguments = takesInfo ? parameters.Append(new PhotonMessageInfo { Sender = PhotonNetwork.LocalPlayer }).ToArray() : parameters;
        method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, arguments, null);
      }
    }
  }
}
