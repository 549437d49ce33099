// Stand-in for BepInEx, the mod loader: the plugin attributes, BaseUnityPlugin, config entries,
// log sources and the Chainloader that loads the plugins of a folder.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
  [AttributeUsage(AttributeTargets.Class)]
  public class BepInPlugin(string GUID, string Name, string Version) : Attribute
  {
    public string GUID { get; } = GUID;
    public string Name { get; } = Name;
    public Version Version { get; } = new(Version);
  }

  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public class BepInDependency(string DependencyGUID) : Attribute
  {
    public string DependencyGUID { get; } = DependencyGUID;
  }

  public class PluginInfo
  {
    public BepInPlugin Metadata { get; internal init; }
  }

  public abstract class BaseUnityPlugin : MonoBehaviour
  {
    protected BaseUnityPlugin()
    {
      Info = new PluginInfo { Metadata = GetType().GetCustomAttribute<BepInPlugin>() };
      Logger = new ManualLogSource(Info.Metadata.Name);
    }

    public PluginInfo Info { get; }
    public ConfigFile Config { get; } = new();
    protected ManualLogSource Logger { get; }
  }
}

namespace BepInEx.Configuration
{
  public class ConfigFile
  {
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description = null)
    {
      return new ConfigEntry<T> { Value = defaultValue };
    }
  }

  public class ConfigEntry<T>
  {
    public T Value { get; set; }
  }
}

namespace BepInEx.Logging
{
  public class ManualLogSource(string sourceName)
  {
    public string SourceName { get; } = sourceName;

    public void LogInfo(object data) => Log("Info", data);

    public void LogError(object data) => Log("Error", data);

    private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
  }
}

namespace BepInEx.Bootstrap
{
  public static class Chainloader
  {
    /// <summary>
    /// Loads the DLLs of the folder and adds each BaseUnityPlugin class with [BepInPlugin] in them
    /// to a new GameObject, so that its Awake runs. An assembly already loaded is taken as it is.
    /// </summary>
    public static void LoadPlugins(string pluginFolder)
    {
      foreach (var file in Directory.GetFiles(pluginFolder, "*.dll"))
      {
        var name = AssemblyName.GetAssemblyName(file).FullName;
        var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(loaded => loaded.FullName == name) ?? Assembly.LoadFrom(file);
        foreach (var type in assembly.GetTypes().Where(type => type.IsSubclassOf(typeof(BaseUnityPlugin)) && type.IsDefined(typeof(BepInPlugin))))
        {
          new GameObject(type.FullName).AddComponent(type);
        }
      }
    }
  }
}
