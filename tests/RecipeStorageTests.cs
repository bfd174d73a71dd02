/*
 * Builds a recipe whose ingredients sit partly in the player's inventory and partly in a chest 4 m
 * away. It crafts or consumes through the patched Player methods, then counts what is left in each
 * place. One case empties storage between the requirement check and consumption, and the shortfall
 * must be logged.
 */
using UnityEngine;
using Xunit;

namespace CookFromStorage.Tests;

public sealed class RecipeStorageTests : PluginTest
{
    private ItemDrop _a, _b;

    /// <summary>A recipe needing 2 A and 1 B at the station; 1 A carried, 3 A and 1 B in a chest 4 m away.</summary>
    private Recipe Scenario(string stationName)
    {
        Load();
        _a = Scene.Prefab("A", "$item_a");
        _b = Scene.Prefab("B", "$item_b");
        Player.GetInventory().AddItem(Scene.Stack(_a, 1));
        Chest = Scene.Chest(4f, Scene.Stack(_a, 3), Scene.Stack(_b, 1));
        var station = new GameObject("Station").AddComponent<CraftingStation>();
        station.m_name = stationName;
        // Recipe storage finds new containers on its refresh, one frame here.
        Scene.Frame();
        return new Recipe
        {
            m_craftingStation = station,
            m_resources = [new Piece.Requirement { m_resItem = _a, m_amount = 2 }, new Piece.Requirement { m_resItem = _b, m_amount = 1 }]
        };
    }

    [Theory]
    [InlineData("$piece_cauldron", true, true)]
    [InlineData("$piece_workbench", true, false)]
    [InlineData("$piece_cauldron", false, false)]
    public void FoodRecipesCountAndConsumeStorage(string stationName, bool automatic, bool craftable)
    {
        var recipe = Scenario(stationName);
        Set("Automation", "Automatic ingredients", automatic);

        Assert.Equal(craftable, Scene.Craft(recipe));

        // Crafting takes 2 A: the 1 carried, then 1 from the chest (3 to 2). B goes from 1 to 0.
        Assert.Equal(craftable ? 0 : 1, Player.GetInventory().CountItems("$item_a"));
        Assert.Equal(craftable ? 2 : 3, Stored(_a));
        Assert.Equal(craftable ? 0 : 1, Stored(_b));
    }

    [Fact]
    public void StorageEmptiedBeforeCraftingIsReported()
    {
        var recipe = Scenario("$piece_preptable");
        Player.m_currentStation = recipe.m_craftingStation;
        Assert.True(Player.HaveRequirements(recipe, false, 1));
        // B is removed after the requirement check passed, so consumption finds storage short and
        // logs it. A is still taken, 1 carried and 1 stored, leaving 2.
        Chest.GetInventory().RemoveItem("$item_b", 1);

        Player.ConsumeResources(recipe.m_resources, 1);

        Assert.Equal(2, Stored(_a));
        Assert.Contains("Storage no longer holds 1 $item_b", Log.ToString());
    }
}
