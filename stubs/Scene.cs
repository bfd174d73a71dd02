// Scene helper for the hosts in example/ and tests/ (no stand-in of its own): loads a plugin as
// BepInEx does, runs frames as Unity does, and builds a small world out of the stand-ins.
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Scene
{
    /// <summary>
    /// Like BepInEx: loads the assembly, finds the class marked [BepInPlugin] and adds it to a new
    /// GameObject, which runs its Awake.
    /// </summary>
    public static BaseUnityPlugin LoadPlugin(string assemblyPath)
    {
        var type = Assembly.LoadFrom(assemblyPath).GetTypes().First(type => type.GetCustomAttribute<BepInPlugin>() != null);
        return (BaseUnityPlugin)new GameObject(type.Name).AddComponent(type);
    }

    /// <summary>One frame: Update on every object, then OnGUI. Keys, buttons and clicks last for this frame only.</summary>
    public static void Frame()
    {
        foreach (var gameObject in GameObject.All.ToArray())
            gameObject.SendMessage("Update");
        GUI.Drawn.Clear();
        foreach (var gameObject in GameObject.All.ToArray())
            gameObject.SendMessage("OnGUI");
        Input.Pressed.Clear();
        ZInput.Pressed.Clear();
        GUI.Click = null;
    }

    /// <summary>Aims the local player at the object for a frame, presses Use for one, then releases it for one.</summary>
    public static void Use(GameObject target)
    {
        Player.m_localPlayer.m_hovering = target;
        Frame();
        ZInput.Press("Use");
        Frame();
        Frame();
    }

    /// <summary>As the crafting panel does at the recipe's station: crafts when the requirements are met.</summary>
    public static bool Craft(Recipe recipe)
    {
        var player = Player.m_localPlayer;
        player.m_currentStation = recipe.m_craftingStation;
        if (!player.HaveRequirements(recipe, false, 1))
            return false;
        player.ConsumeResources(recipe.m_resources, 1);
        return true;
    }

    /// <summary>Destroys every object (a plugin's OnDestroy runs) and forgets the local player and input.</summary>
    public static void Reset()
    {
        foreach (var gameObject in GameObject.All.ToArray())
            Object.Destroy(gameObject);
        Player.m_localPlayer = null;
        Input.Pressed.Clear();
        ZInput.Pressed.Clear();
        GUI.Click = null;
        GUI.Drawn.Clear();
    }

    public static Player LocalPlayer()
    {
        Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
        return Player.m_localPlayer;
    }

    /// <summary>An item prefab; the local player, when there is one, knows its material.</summary>
    public static ItemDrop Prefab(string name, string sharedName)
    {
        var prefab = new GameObject(name).AddComponent<ItemDrop>();
        prefab.m_itemData.m_shared.m_name = sharedName;
        prefab.m_itemData.m_dropPrefab = prefab.gameObject;
        Player.m_localPlayer?.m_knownMaterial.Add(sharedName);
        return prefab;
    }

    public static ItemDrop.ItemData Stack(ItemDrop prefab, int count) =>
        new() { m_shared = prefab.m_itemData.m_shared, m_stack = count, m_dropPrefab = prefab.gameObject };

    public static Container Chest(float x, params ItemDrop.ItemData[] items)
    {
        var chest = Networked("Chest", x).AddComponent<Container>();
        chest.m_inventory.m_inventory.AddRange(items);
        return chest;
    }

    /// <summary>A lit cooking station with three slots, cooking each input, and its add-food switch.</summary>
    public static CookingStation StationAt(float x, params ItemDrop[] inputs)
    {
        var station = Networked("Cooking station", x).AddComponent<CookingStation>();
        station.m_name = "$piece_cookingstation";
        station.m_nview = station.GetComponent<ZNetView>();
        foreach (var input in inputs)
            station.m_conversion.Add(new CookingStation.ItemConversion { m_from = input, m_to = Prefab("Cooked" + input.name, input.m_itemData.m_shared.m_name + "_cooked") });
        var addFood = new GameObject("Add food");
        addFood.transform.parent = station.transform;
        station.m_addFoodSwitch = addFood.AddComponent<Switch>();
        return station;
    }

    /// <summary>An empty Fermenter under a roof, fermenting each base.</summary>
    public static Fermenter FermenterAt(float x, params ItemDrop[] bases)
    {
        var fermenter = Networked("Fermenter", x).AddComponent<Fermenter>();
        fermenter.m_nview = fermenter.GetComponent<ZNetView>();
        foreach (var mead in bases)
            fermenter.m_conversion.Add(new Fermenter.ItemConversion { m_from = mead, m_to = Prefab("Fermented" + mead.name, mead.m_itemData.m_shared.m_name + "_fermented") });
        return fermenter;
    }

    private static GameObject Networked(string name, float x)
    {
        var gameObject = new GameObject(name);
        gameObject.transform.position = new Vector3(x, 0f, 0f);
        gameObject.AddComponent<ZNetView>();
        return gameObject;
    }
}
