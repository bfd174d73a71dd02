using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace ValheimMods.Common.Crafting;

/// <summary>
/// Lets recipes count and consume ingredients from accessible, locally owned storage around the
/// local player. One registration is live at a time; while none is, its patches leave the game
/// alone.
/// </summary>
public sealed class RecipeStorage
{
    private static readonly string[] FoodStations = ["$piece_cauldron", "$piece_preptable", "$piece_meadcauldron"];
    private static RecipeStorage _active;

    private readonly ContainerRegistry _registry = new();
    private readonly bool _foodOnly;
    private readonly Action _stopCoroutines;
    private readonly Action<string> _warning;
    private readonly Action<string> _error;
    private readonly Func<bool> _enabled;
    private readonly Func<float> _radius;

    private RecipeStorage(bool foodOnly, Action stopCoroutines, Action<string> warning, Action<string> error,
        Func<bool> enabled, Func<float> radius)
    {
        _foodOnly = foodOnly;
        _stopCoroutines = stopCoroutines;
        _warning = warning;
        _error = error;
        _enabled = enabled;
        _radius = radius;
    }

    /// <summary>
    /// Finds the containers already in the world, refreshes them once a second from a coroutine
    /// started with startCoroutine, and makes this registration the one the patches consult.
    /// </summary>
    public static RecipeStorage Register(bool foodOnly, Func<IEnumerator, Coroutine> startCoroutine, Action stopCoroutines,
        Action<string> warning, Action<string> error, Func<bool> enabled, Func<float> radius)
    {
        if (_active != null)
            throw new InvalidOperationException("Recipe storage is already registered; dispose the other registration first.");
        var storage = new RecipeStorage(foodOnly, stopCoroutines, warning, error, enabled, radius);
        storage._registry.Initialize();
        startCoroutine(storage.Refresh());
        _active = storage;
        return storage;
    }

    public void Dispose()
    {
        _stopCoroutines();
        if (_active == this)
            _active = null;
        _registry.Clear();
    }

    private IEnumerator Refresh()
    {
        while (true)
        {
            yield return new WaitForSeconds(1f);
            _registry.Initialize();
        }
    }

    /// <summary>
    /// The live registration when it applies to this player's crafting: the local player, at a food
    /// station (any station unless food only), with the setting on.
    /// </summary>
    private static RecipeStorage For(Player player)
    {
        var storage = _active;
        var station = player == Player.m_localPlayer ? player.GetCurrentCraftingStation() : null;
        if (storage == null || station == null || (storage._foodOnly && !FoodStations.Contains(station.m_name)) || !storage._enabled())
            return null;
        return storage;
    }

    /// <summary>
    /// Inventories of accessible, locally owned containers within the radius, nearest first.
    /// </summary>
    private List<Inventory> Sources(Player player)
    {
        float radius = StorageRange.Clamp(_radius());
        Vector3 position = player.transform.position;
        _registry.PruneDestroyed(null);
        return _registry.Containers
            .Where(container => ContainerRegistry.IsAccessible(container, player, radius, true))
            .OrderBy(container => (container.transform.position - position).sqrMagnitude)
            .Select(container => container.GetInventory())
            .ToList();
    }

    /// <summary>
    /// Takes from storage what the inventory lacks of each requirement, so the game then finds the
    /// rest in the inventory. A shortfall is reported as a warning.
    /// </summary>
    private void TakeMissing(Player player, Piece.Requirement[] requirements, int qualityLevel, int multiplier)
    {
        var sources = Sources(player);
        foreach (var requirement in requirements)
        {
            string name = requirement.m_resItem.m_itemData.m_shared.m_name;
            int missing = requirement.GetAmount(qualityLevel) * multiplier - player.GetInventory().CountItems(name);
            foreach (var inventory in sources.TakeWhile(_ => missing > 0))
            {
                int taken = Math.Min(missing, inventory.CountItems(name));
                if (taken <= 0)
                    continue;
                inventory.RemoveItem(name, taken);
                missing -= taken;
            }
            if (missing > 0)
                _warning($"Storage no longer holds {missing} {name} for this recipe; the game takes what the inventory has.");
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.HaveRequirements), typeof(Recipe), typeof(bool), typeof(int))]
    private static class HaveRequirementsPatch
    {
        /// <summary>
        /// Turns a false result true when inventory and storage together hold every requirement.
        /// </summary>
        [HarmonyPostfix]
        private static void AfterHaveRequirements(Player __instance, Recipe recipe, int qualityLevel, ref bool __result)
        {
            var storage = __result ? null : For(__instance);
            if (storage == null)
                return;
            var sources = storage.Sources(__instance);
            __result = recipe.m_resources.All(requirement =>
            {
                string name = requirement.m_resItem.m_itemData.m_shared.m_name;
                return __instance.GetInventory().CountItems(name) + sources.Sum(inventory => inventory.CountItems(name))
                    >= requirement.GetAmount(qualityLevel);
            });
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.ConsumeResources))]
    private static class ConsumeResourcesPatch
    {
        /// <summary>
        /// Runs before the game takes the requirements from the inventory. A failure is reported and
        /// leaves the game's own consumption to run.
        /// </summary>
        [HarmonyPrefix]
        private static void BeforeConsumeResources(Player __instance, Piece.Requirement[] requirements, int qualityLevel, int multiplier)
        {
            var storage = For(__instance);
            if (storage == null)
                return;
            try
            {
                storage.TakeMissing(__instance, requirements, qualityLevel, multiplier);
            }
            catch (Exception exception)
            {
                storage._error("Taking recipe ingredients from storage failed. " + exception);
            }
        }
    }
}
