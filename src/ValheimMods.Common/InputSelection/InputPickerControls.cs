using System;

namespace ValheimMods.Common.InputSelection;

/// <summary>
/// What the picker reads and changes through its user: settings, preferences, selection and the
/// Use press state, each read live through a delegate.
/// </summary>
public sealed class InputPickerControls
{
    public InputPickerControls(Func<bool> enabled, Func<InputPreferences> preferences, Action<InputPreferences> save,
        Func<string> selected, Action<string> select, Action<Player, bool> observe, Func<string> hint,
        Func<string> heldType, Func<bool> stopped)
    {
        Enabled = enabled;
        Preferences = preferences;
        Save = save;
        Selected = selected;
        Select = select;
        Observe = observe;
        Hint = hint;
        HeldType = heldType;
        Stopped = stopped;
    }

    public Func<bool> Enabled { get; }
    /// <summary>Null when the preferences are invalid or unavailable, which blocks insertion.</summary>
    public Func<InputPreferences> Preferences { get; }
    public Action<InputPreferences> Save { get; }
    public Func<string> Selected { get; }
    public Action<string> Select { get; }
    /// <summary>Called each frame with the local player and whether Use may insert.</summary>
    public Action<Player, bool> Observe { get; }
    public Func<string> Hint { get; }
    public Func<string> HeldType { get; }
    public Func<bool> Stopped { get; }
}
