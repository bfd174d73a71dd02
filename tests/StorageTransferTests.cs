/*
 * Xunit tests check that using a cooking station or fermenter draws one matching item from a
 * nearby chest, and that blocking conditions leave the chest alone. Each test calls Load first,
 * then builds the chest and station through Scene, triggers the use, and asserts on slots, the
 * player's last message and the stored count.
 */
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace CookFromStorage.Tests;

public sealed class StorageTransferTests : PluginTest
{
    [Fact]
    public void UseAtCookingStationTakesOneRawItemFromChest()
    {
        Load();
        Chest = Scene.Chest(5f, Scene.Stack(Meat, 3));
        var station = Scene.StationAt(2f, Meat);

        Scene.Use(station.m_addFoodSwitch.gameObject);

        // Only the first of three slots is filled, so the chest's stack of three drops to two.
        Assert.Equal(["RawMeat", null, null], station.m_slots);
        Assert.Equal(2, Stored(Meat));
    }

    [Theory]
    [InlineData("fire out", null, "$msg_needfire")]
    [InlineData("meat carried", "RawMeat", null)]
    [InlineData("chest destroyed", null, "$msg_nocookitems")]
    [InlineData("chest out of radius", null, "$msg_nocookitems")]
    [InlineData("chest private", null, "$msg_nocookitems")]
    [InlineData("chest warded", null, "$msg_nocookitems")]
    [InlineData("automatic ingredients off", null, "$msg_nocookitems")]
    public void CookingStationLeavesTheChestAlone(string setup, string inserted, string message)
    {
        Load();
        // Only the out-of-radius case places the chest at 21 instead of 5.
        Chest = Scene.Chest(setup == "chest out of radius" ? 21f : 5f, Scene.Stack(Meat, 3));
        var station = Scene.StationAt(2f, Meat);
        switch (setup)
        {
            case "fire out": station.m_fireLit = false; break;
            // The carried meat goes into the slot, which is why the player's inventory is empty
            // afterwards while the chest still holds three.
            case "meat carried": Player.GetInventory().AddItem(Scene.Stack(Meat, 1)); break;
            case "chest destroyed": Object.Destroy(Chest.gameObject); break;
            case "chest private": Chest.m_private = true; Chest.m_creator = 2; break;
            case "chest warded": new GameObject("Ward").AddComponent<PrivateArea>().transform.position = Chest.transform.position; break;
            case "automatic ingredients off": Set("Automation", "Automatic ingredients", false); break;
        }

        Scene.Use(station.m_addFoodSwitch.gameObject);

        Assert.Equal(inserted, station.m_slots[0]);
        Assert.Equal(message, Player.LastMessage);
        // In every case the chest keeps all three meat, so nothing was taken from storage.
        Assert.Equal(3, Stored(Meat));
        Assert.Empty(Player.GetInventory().GetAllItems());
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void UseAtEmptyFermenterTakesOneMeadBaseOnlyUnderARoof(bool roofed)
    {
        Load();
        var mead = Scene.Prefab("MeadBaseTasty", "$item_mead_base_tasty");
        Chest = Scene.Chest(5f, Scene.Stack(mead, 2));
        var fermenter = Scene.FermenterAt(3f, mead);
        fermenter.m_hasRoof = roofed;

        Scene.Use(fermenter.gameObject);

        // A roofed fermenter holds the stable hash of the prefab name and the chest drops from two
        // to one; unroofed, the content stays 0 and the chest keeps both.
        Assert.Equal(roofed ? "MeadBaseTasty".GetStableHashCode() : 0, fermenter.GetContent());
        Assert.Equal(roofed ? 1 : 2, Stored(mead));
    }

    [Fact]
    public void TransferTheTargetDoesNotConfirmPutsTheItemBack()
    {
        Load();
        var item = Scene.Stack(Meat, 1);
        Player.GetInventory().AddItem(item);

        // The last callback returns false, so ConsumeOne reports false, puts the whole stack of
        // one back, and logs the target name.
        Assert.False(StorageInputTransfer.ConsumeOne(null, Player.GetInventory(), Player, item, "Test target",
            () => true, () => { }, () => false));

        Assert.Same(item, Assert.Single(Player.GetInventory().GetAllItems()));
        Assert.Equal(1, item.m_stack);
        Assert.Contains("Test target", Log.ToString());
    }
}
