/*
 * Drives the F8 input picker through scene frames by aiming the player at a cooking station's
 * add-food switch, pressing F8 and clicking drawn buttons. The tests then check the text drawn,
 * what Use inserts, the preferences written to the config file, and that those preferences survive
 * destroying and reloading the plugin. A second test makes saving fail and checks that insertion
 * is then blocked with a message.
 */
using System.IO;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace CookFromStorage.Tests;

public sealed class InputPickerTests : PluginTest
{
    private void Aim(GameObject target)
    {
        Player.m_hovering = target;
        Scene.Frame();
    }

    private static void PressAndDraw(KeyCode key)
    {
        Input.Press(key);
        Scene.Frame();
    }

    private static void Click(string button)
    {
        GUI.Click = button;
        Scene.Frame();
    }

    [Fact]
    public void F8OpensThePickerToChooseTheNextInputAndEditPreferences()
    {
        var station = TwoInputScene(null);
        var addFood = station.m_addFoodSwitch.gameObject;
        Player.GetInventory().AddItem(Scene.Stack(Fish, 1));
        Aim(addFood);
        Assert.Contains("F8: choose / preferences", GUI.Drawn);

        PressAndDraw(KeyCode.F8);
        Assert.Contains("$item_meat_raw: 0 carried, 2 in storage", GUI.Drawn);
        Assert.Contains("$item_fish_raw: 1 carried, 2 in storage", GUI.Drawn);
        Scene.Use(addFood);
        // With the picker open, Use inserts nothing until an input is chosen.
        Assert.Null(station.m_slots[0]);

        Click("Choose $item_meat_raw");
        Scene.Use(addFood);
        Assert.Equal("RawMeat", station.m_slots[0]);

        PressAndDraw(KeyCode.F8);
        Click("Raise $item_fish_raw");
        Click("Never $item_meat_raw");
        // The stored value is the priority list, a bar, then the never-add list: fish raised above
        // meat, and meat excluded.
        Assert.Contains("Player 1 = RawFish,RawMeat|RawMeat", File.ReadAllText(ConfigFile));

        Object.Destroy(Plugin.gameObject);
        Load();
        Aim(addFood);
        PressAndDraw(KeyCode.F8);
        // After the reload, storage shows 1 meat because one went into the slot earlier.
        Assert.Contains("$item_meat_raw: 0 carried, 1 in storage [never auto-add]", GUI.Drawn);

        Aim(null);
        PressAndDraw(KeyCode.F8);
        Assert.Empty(GUI.Drawn);
    }

    [Fact]
    public void AFailedSaveBlocksInsertion()
    {
        var station = TwoInputScene(null);
        var addFood = station.m_addFoodSwitch.gameObject;
        Aim(addFood);
        PressAndDraw(KeyCode.F8);
        File.Delete(ConfigFile);
        // A directory at the config path makes the file write fail, which is the save failure
        // under test.
        Directory.CreateDirectory(ConfigFile);

        Click("Raise $item_fish_raw");
        Assert.Equal("Could not save cooking preferences. Insertion blocked; check the log.", Player.LastMessage);

        PressAndDraw(KeyCode.F8);
        Scene.Use(addFood);
        Assert.Null(station.m_slots[0]);
        Assert.Equal("Station preferences are invalid or unavailable. Insertion blocked; check the log/config.", Player.LastMessage);
    }
}
