/*
 * Checks how the plugin picks which raw input a cooking station's Use takes. The stored preference
 * text "priority|excluded" is parsed and edited, and the input-type session is traced step by
 * step. The preference and selection tests run through the scene and assert the filled slot, the
 * message shown, what left storage and what was logged. The last two tests call InputPreferences
 * and InputTypeSession directly.
 */
using System;
using UnityEngine;
using ValheimMods.Common.InputSelection;
using Xunit;

namespace CookFromStorage.Tests;

public sealed class InputSelectionTests : PluginTest
{
    [Theory]
    [InlineData("RawFish,RawMeat|", true, "RawFish", null)]
    [InlineData("RawMeat,RawFish|RawMeat", true, "RawFish", null)]
    [InlineData("RawFish,RawMeat|RawFish,RawMeat", true, null, "Items set to Never auto-add (F8)")]
    [InlineData("RawFish,RawMeat", true, null, "Station preferences are invalid or unavailable. Insertion blocked; check the log/config.")]
    [InlineData("RawFish,RawMeat|", false, "RawMeat", null)]
    public void UseInsertsByPriorityAndNeverAnExcludedType(string stored, bool selection, string inserted, string message)
    {
        var station = TwoInputScene(stored);
        Set("Input selection", "Enabled", selection);

        Scene.Use(station.m_addFoodSwitch.gameObject);

        Assert.Equal(inserted, station.m_slots[0]);
        Assert.Equal(message, Player.LastMessage);
        // Meat and fish in storage total 4 unless one was inserted, which leaves 3.
        Assert.Equal(inserted == null ? 4 : 3, Stored(Meat) + Stored(Fish));
        // Only stored text without a bar must produce the parse error in the log.
        Assert.Equal(!stored.Contains('|'), Log.ToString().Contains("Invalid cooking input preferences"));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ChosenTypeComesFromTheInventoryBeforeStorage(bool carried)
    {
        var station = TwoInputScene("RawFish,RawMeat|");
        if (carried)
            Player.GetInventory().AddItem(Scene.Stack(Meat, 1));
        Player.m_hovering = station.m_addFoodSwitch.gameObject;
        Scene.Frame();
        CookingInputSelection.Session.Select("RawMeat");

        Scene.Use(station.m_addFoodSwitch.gameObject);

        Assert.Equal("RawMeat", station.m_slots[0]);
        Assert.Empty(Player.GetInventory().GetAllItems());
        // The inventory always ends empty. A carried meat goes in first and leaves storage at 2;
        // otherwise one comes from storage, 2 to 1.
        Assert.Equal(carried ? 2 : 1, Stored(Meat));
    }

    [Fact]
    public void PreferencesParseTrimmedListsAndEditIntoNewOnes()
    {
        // Entries are trimmed, empty ones dropped, and unknown names kept, giving priority
        // [RawFish, Unknown] and excluded [RawMeat].
        var preferences = InputPreferences.Parse(" RawFish, ,Unknown |RawMeat,");

        Assert.Equal(["RawFish", "Unknown"], preferences.Priority);
        Assert.True(preferences.IsExcluded("RawMeat"));
        // Raise moves a name up one place, and a name not yet listed is appended first. [RawFish,
        // Unknown] plus RawMeat becomes RawFish, RawMeat, Unknown.
        Assert.Equal("RawFish,RawMeat,Unknown|RawMeat", preferences.Raise("RawMeat").Serialize());
        Assert.Equal("Unknown,RawFish|", preferences.Raise("Unknown").WithExcluded("RawMeat", false).Serialize());
        Assert.Equal("RawFish,Unknown|RawMeat,RawFish", preferences.WithExcluded("RawFish", true).Serialize());
        // Each edit returns new preferences and leaves the parsed ones unchanged.
        Assert.Equal("RawFish,Unknown|RawMeat", preferences.Serialize());
        Assert.Throws<FormatException>(() => InputPreferences.Parse("RawFish,RawMeat"));
        Assert.Throws<FormatException>(() => InputPreferences.Parse("RawFish|RawMeat|"));
    }

    [Fact]
    public void SessionResolvesHeldThenSelectedThenPriorityAndStopsOncePerPress()
    {
        var station = new GameObject("Station").AddComponent<Switch>();
        var session = new InputTypeSession(true);
        var preferences = InputPreferences.Parse("B,A|A");

        session.Observe(station, true, true, false);
        // B ranks first and A is excluded, so from A, C and B the result is B.
        Assert.Equal("B", session.Resolve(preferences, ["A", "C", "B"]));
        // Until the next Observe, the earlier result B is kept even though only C is offered.
        Assert.Equal("B", session.Resolve(preferences, ["C"]));
        session.Observe(station, false, false, false);
        // B is not offered and A is excluded, so C comes next.
        Assert.Equal("C", session.Resolve(preferences, ["A", "C"]));
        session.Observe(station, false, false, false);
        Assert.Null(session.Resolve(preferences, ["A"]));
        session.Observe(station, false, false, false);
        session.Select("A");
        // A selected type wins even with no candidates offered and even though A is excluded.
        Assert.Equal("A", session.Resolve(preferences, []));

        session.Observe(station, true, true, true);
        Assert.False(session.CanInsert);
        Assert.False(session.Stop());
        session.Observe(station, true, false, false);
        Assert.True(session.IsStopped);
        session.Observe(station, false, false, false);
        Assert.True(session.CanInsert);
        // Stop succeeds only once between observations: true, then false.
        Assert.True(session.Stop());
        Assert.False(session.Stop());

        // Observing no station clears the selection and forbids insertion.
        session.Observe(null, false, false, false);
        Assert.Null(session.Selected);
        Assert.False(session.CanInsert);
    }
}
