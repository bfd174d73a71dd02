using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ValheimMods.Common.InputSelection;

/// <summary>
/// Tracks which input type a Use press inserts: the station aimed at, the type chosen in the picker,
/// the type the current press resolved, and whether the press was stopped.
/// </summary>
public sealed class InputTypeSession
{
    private readonly bool _keepSelection;
    private bool _blocked;

    /// <param name="keepSelection">Keeps the chosen type for later presses; otherwise it serves one press.</param>
    public InputTypeSession(bool keepSelection) => _keepSelection = keepSelection;

    /// <summary>The supported station aimed at, as last observed.</summary>
    public Component Context { get; private set; }
    public string Selected { get; private set; }
    /// <summary>The type the current press resolved; repeats while Use is held keep it.</summary>
    public string HeldType { get; private set; }
    public bool IsStopped { get; private set; }
    public bool CanInsert => Context != null && !_blocked && !IsStopped;

    public void Select(string prefab) => Selected = prefab;

    /// <summary>
    /// A change of station drops the chosen and held type. A new press resets the held type, and one
    /// made while blocked stays stopped; releasing Use resets the held type and the stop.
    /// </summary>
    public void Observe(Component station, bool useHeld, bool usePressed, bool blocked)
    {
        if (station != Context)
        {
            Context = station;
            Selected = null;
            HeldType = null;
        }
        _blocked = blocked;
        if (usePressed)
        {
            HeldType = null;
            IsStopped = blocked;
        }
        else if (!useHeld)
        {
            HeldType = null;
            IsStopped = false;
        }
    }

    /// <summary>
    /// The held type, else the selected one even when none is available, else the first available by
    /// priority, then available types the priority does not name. Never an excluded type unless it
    /// was selected; null when there is none.
    /// </summary>
    public string Resolve(InputPreferences preferences, IReadOnlyCollection<string> available)
    {
        if (HeldType != null)
            return HeldType;
        HeldType = Selected ?? preferences.Priority.Where(available.Contains)
            .Concat(available.Where(id => !preferences.Priority.Contains(id)))
            .FirstOrDefault(id => !preferences.IsExcluded(id));
        if (!_keepSelection)
            Selected = null;
        return HeldType;
    }

    /// <summary>Stops insertion until Use is released; true only for the first stop of a press.</summary>
    public bool Stop()
    {
        if (IsStopped)
            return false;
        IsStopped = true;
        return true;
    }

    public void Clear()
    {
        Context = null;
        Selected = null;
        HeldType = null;
        IsStopped = false;
        _blocked = false;
    }
}
