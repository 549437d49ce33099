// Stand-in for REPOLib's content loading: registers the items that each *.bundle.json of a plugin
// folder lists with the game, each with an inactive prefab holding the listed components.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace REPOLib;

public static class BundleLoader
{
  private record BundleItem(string name, float value, string[] components);

  public static void LoadBundles(string pluginFolder)
  {
    foreach (var file in Directory.GetFiles(pluginFolder, "*.bundle.json"))
    {
      foreach (var item in JsonSerializer.Deserialize<BundleItem[]>(File.ReadAllText(file)))
      {
        Content.Register(item.name, item.value, item.components.Select(FindType).ToArray());
      }
    }
  }

  private static Type FindType(string typeName)
  {
    return AppDomain.CurrentDomain.GetAssemblies().Select(assembly => assembly.GetType(typeName)).First(type => type != null);
  }
}
