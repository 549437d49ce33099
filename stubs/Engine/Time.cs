// Stand-in for the Unity engine's time and frame loop, its value types, level changes
// (UnityEngine.SceneManagement) and the AddComponent extension of Unity.VisualScripting.
using System.Linq;

namespace UnityEngine
{
  public struct Vector3
  {
    public float x, y, z;

    public Vector3(float x, float y, float z)
    {
      this.x = x;
      this.y = y;
      this.z = z;
    }
  }

  public struct Quaternion
  {
    public float x, y, z, w;

    public static Quaternion identity => new() { w = 1 };
  }

  public static class Time
  {
    public static float deltaTime { get; private set; }

    /// <summary>
    /// Runs one frame: Start for the components that have not started, then Update, of the active
    /// objects in the scene in creation order. What is created during the frame waits for the next.
    /// </summary>
    public static void RunFrame(float deltaTime)
    {
      Time.deltaTime = deltaTime;
      var live = GameObject.scene.Where(gameObject => gameObject.activeInHierarchy).SelectMany(gameObject => gameObject.components).OfType<MonoBehaviour>().ToList();
      foreach (var component in live.Where(component => !component.started && component))
      {
        component.started = true;
        component.SendMessage("Start");
      }
      foreach (var component in live.Where(component => component.started && component && component.gameObject.activeInHierarchy))
      {
        component.SendMessage("Update");
      }
    }
  }
}

namespace UnityEngine.SceneManagement
{
  public static class SceneManager
  {
    /// <summary>
    /// Changes the level: every object is destroyed but those kept through DontDestroyOnLoad or
    /// flagged HideAndDontSave.
    /// </summary>
    public static void LoadScene(string sceneName)
    {
      var roots = GameObject.scene.Where(gameObject => gameObject.transform.parent == null);
      foreach (var gameObject in roots.Where(root => !root.dontDestroyOnLoad && root.hideFlags != HideFlags.HideAndDontSave).ToList())
      {
        Object.Destroy(gameObject);
      }
    }
  }
}

namespace Unity.VisualScripting
{
  using UnityEngine;

  public static class ComponentHolderProtocol
  {
    public static T AddComponent<T>(this Object uo) where T : Component
    {
      return (uo as GameObject ?? ((Component)uo).gameObject).AddComponent<T>();
    }
  }
}
