// Loads the plugin as BepInEx does, then plays a short session in a scene built from the stand-ins:
// Use (E) at a cooking station and a Fermenter, and one food recipe crafted at a cauldron.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using UnityEngine;

// Set before LoadPlugin because the plugin's base constructor builds its config path from
// Paths.ConfigPath, so the .cfg file lands under the program's own output folder.
Paths.ConfigPath = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");
Scene.LoadPlugin(Path.Combine(AppContext.BaseDirectory, "CookFromStorage.dll"));

var player = Scene.LocalPlayer();
var meat = Scene.Prefab("RawMeat", "$item_meat_raw");
var honey = Scene.Prefab("Honey", "$item_honey");
var meadBase = Scene.Prefab("MeadBaseMinorHealth", "$item_mead_base_minorhealth");
// The chest is 5 m away and holds 3 raw meat, 2 mead bases and 2 honey. With the 1 honey the
// player carries, the cauldron recipe (2 honey, 1 meat) can only be met with at least 1 honey and
// 1 meat taken from the chest.
var chest = Scene.Chest(5f, Scene.Stack(meat, 3), Scene.Stack(meadBase, 2), Scene.Stack(honey, 2));
var station = Scene.StationAt(2f, meat);
var fermenter = Scene.FermenterAt(3f, meadBase);
var cauldron = new GameObject("Cauldron").AddComponent<CraftingStation>();
cauldron.m_name = "$piece_cauldron";
var recipe = new Recipe
{
    m_craftingStation = cauldron,
    m_resources = [new Piece.Requirement { m_resItem = honey, m_amount = 2 }, new Piece.Requirement { m_resItem = meat, m_amount = 1 }]
};
player.GetInventory().AddItem(Scene.Stack(honey, 1));

// One frame runs before any Use, as in the tests, where storage finds new containers on its
// refresh.
Scene.Frame();
Print("Start: the chest is 5 m away; the player carries 1 honey");
Scene.Use(station.m_addFoodSwitch.gameObject);
Print("E at the cooking station");
Scene.Use(fermenter.gameObject);
Print("E at the Fermenter");
Print($"Crafted the cauldron recipe (2 honey, 1 raw meat): {Scene.Craft(recipe)}");

void Print(string step)
{
    Console.WriteLine($"== {step}");
    Console.WriteLine($"   cooking station slots: {string.Join(", ", station.m_slots.Select(slot => slot ?? "-"))}");
    // The fermenter keeps only a stable hash, so its content is named by finding the conversion
    // input whose name hashes to it. An empty fermenter holds 0, which matches none and prints
    // "empty".
    Console.WriteLine($"   fermenter: {fermenter.m_conversion.FirstOrDefault(conversion => conversion.m_from.name.GetStableHashCode() == fermenter.GetContent())?.m_from.name ?? "empty"}");
    Console.WriteLine($"   chest: {Items(chest.GetInventory())}");
    Console.WriteLine($"   inventory: {Items(player.GetInventory())}");
    Console.WriteLine($"   message: {player.LastMessage ?? "-"}");
    // Cleared after each step so that a message appears only under the step that produced it.
    player.LastMessage = null;
}

// Each stack prints as its count and prefab name, for example "3 RawMeat". An inventory with no
// stacks prints "empty".
static string Items(Inventory inventory) =>
    inventory.GetAllItems().Count == 0 ? "empty" : string.Join(", ", inventory.GetAllItems().Select(item => $"{item.m_stack} {item.m_dropPrefab.name}"));
