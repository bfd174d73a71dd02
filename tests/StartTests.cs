/*
 * Checks that loading the plugin writes its default settings to the config file, patches four game
 * methods with prefixes or postfixes owned by the plugin's GUID, and logs the picker registration.
 * Destroying the plugin's object must then remove every one of those patches.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using Xunit;
using Object = UnityEngine.Object;

namespace CookFromStorage.Tests;

public sealed class StartTests : PluginTest
{
    private static readonly System.Reflection.MethodInfo[] Hooks =
    [
        AccessTools.Method(typeof(Container), nameof(Container.Awake)),
        AccessTools.Method(typeof(Container), nameof(Container.OnDestroyed)),
        AccessTools.Method(typeof(CookingStation), nameof(CookingStation.OnInteract), [typeof(Humanoid)]),
        AccessTools.Method(typeof(Fermenter), nameof(Fermenter.Interact))
    ];

    /// <summary>
    /// Counts only patches owned by the plugin GUID. A method that was never patched gives null
    /// info, and so false.
    /// </summary>
    private static bool Patched(System.Reflection.MethodInfo method) =>
        Harmony.GetPatchInfo(method) is { } info &&
        info.Prefixes.Concat(info.Postfixes).Any(patch => patch.owner == CookFromStoragePlugin.PluginGuid);

    [Fact]
    public void LoadBindsSettingsAndPatchesUntilDestroyed()
    {
        Load();
        Scene.Frame();

        var config = File.ReadAllText(ConfigFile);
        Assert.Contains("[Storage]", config);
        Assert.Contains("Storage radius = 20", config);
        Assert.Contains("Automatic ingredients = True", config);
        Assert.Contains("Enabled = True", config);
        Assert.Contains("Open key = F8", config);
        Assert.All(Hooks, method => Assert.True(Patched(method), method.Name));
        Assert.Contains("input picker registered", Log.ToString());

        Object.Destroy(Plugin.gameObject);
        Assert.DoesNotContain(Hooks, Patched);
    }
}
