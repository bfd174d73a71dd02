using System;
using System.IO;
using BepInEx;
using Xunit;

// The plugin, its patches and its static state are process-wide: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CookFromStorage.Tests;

/// <summary>
/// Each test gets a fresh config folder and captured log; the plugin is loaded as the example loads
/// it, and the whole scene, plugin included, is destroyed afterwards.
/// </summary>
public abstract class PluginTest : IDisposable
{
    private readonly TextWriter _console = Console.Out;
    protected readonly StringWriter Log = new();
    protected readonly string ConfigFile;
    protected BaseUnityPlugin Plugin;
    protected Player Player;
    protected ItemDrop Meat, Fish;
    protected Container Chest;

    protected PluginTest()
    {
        Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "cookfromstorage-tests", Guid.NewGuid().ToString("N"));
        ConfigFile = Path.Combine(Paths.ConfigPath, CookFromStoragePlugin.PluginGuid + ".cfg");
        Directory.CreateDirectory(Paths.ConfigPath);
        Console.SetOut(Log);
    }

    /// <summary>Loads the plugin, then (first time) the player and the raw meat and fish prefabs.</summary>
    protected void Load()
    {
        Plugin = Scene.LoadPlugin(Path.Combine(AppContext.BaseDirectory, "CookFromStorage.dll"));
        Player ??= Scene.LocalPlayer();
        Meat ??= Scene.Prefab("RawMeat", "$item_meat_raw");
        Fish ??= Scene.Prefab("RawFish", "$item_fish_raw");
    }

    protected void Set<T>(string section, string key, T value) => Plugin.Config.Bind(section, key, value).Value = value;

    /// <summary>
    /// A station cooking raw meat and raw fish, and a chest with 2 of each; stored, when given, is
    /// the player's preferences for the station in the .cfg file before the plugin loads.
    /// </summary>
    protected CookingStation TwoInputScene(string stored)
    {
        if (stored != null)
            File.WriteAllText(ConfigFile, $"[Input preferences $piece_cookingstation]\nPlayer 1 = {stored}\n");
        Load();
        Chest = Scene.Chest(5f, Scene.Stack(Meat, 2), Scene.Stack(Fish, 2));
        return Scene.StationAt(2f, Meat, Fish);
    }

    protected int Stored(ItemDrop prefab) => Chest.GetInventory().CountItems(prefab.m_itemData.m_shared.m_name);

    public void Dispose()
    {
        Scene.Reset();
        Console.SetOut(_console);
        Directory.Delete(Paths.ConfigPath, true);
    }
}
