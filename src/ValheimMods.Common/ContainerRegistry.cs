using System;
using System.Collections.Generic;
using System.Linq;
using Object = UnityEngine.Object;

namespace ValheimMods.Common;

/// <summary>
/// The containers a user knows of, fed by container creation and destruction, and the check for
/// whether the local player may take from one.
/// </summary>
public sealed class ContainerRegistry
{
    private readonly HashSet<Container> _containers = new();

    public IReadOnlyCollection<Container> Containers => _containers;

    /// <summary>
    /// Starts over with every live container already in the world, so containers that exist before
    /// the user are known too.
    /// </summary>
    public void Initialize()
    {
        _containers.Clear();
        _containers.UnionWith(Object.FindObjectsOfType<Container>());
    }

    public void Add(Container container) => _containers.Add(container);

    public void Remove(Container container) => _containers.Remove(container);

    public void Clear() => _containers.Clear();

    /// <summary>
    /// Drops destroyed containers, telling removed of each when it is not null.
    /// </summary>
    public void PruneDestroyed(Action<Container> removed)
    {
        foreach (var container in _containers.Where(container => container == null).ToArray())
        {
            _containers.Remove(container);
            removed?.Invoke(container);
        }
    }

    /// <summary>
    /// The container is alive with a valid network view, within radius of the player, opens for the
    /// player (private chests) and is not behind a ward that denies access; with requireOwner, it is
    /// also owned locally.
    /// </summary>
    public static bool IsAccessible(Container container, Player player, float radius, bool requireOwner)
    {
        return container != null
            && player != null
            && container.m_nview != null
            && container.m_nview.IsValid()
            && (container.transform.position - player.transform.position).sqrMagnitude <= radius * radius
            && container.CheckAccess(player.GetPlayerID())
            && PrivateArea.CheckAccess(container.transform.position, 0f, false, false)
            && (!requireOwner || container.IsOwner());
    }
}
