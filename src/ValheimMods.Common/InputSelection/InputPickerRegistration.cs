using System;
using UnityEngine;

namespace ValheimMods.Common.InputSelection;

/// <summary>
/// One registered picker. Its user calls Update each frame, Draw from OnGUI, and Dispose when done.
/// </summary>
public sealed class InputPickerRegistration
{
    private readonly Func<bool> _enabled;
    private readonly Func<KeyCode> _key;
    private readonly Func<Player, InputPreviewSnapshot> _read;
    private readonly InputPickerControls _controls;
    private InputPreviewSnapshot _snapshot;
    private bool _open;
    private bool _disposed;

    internal InputPickerRegistration(Func<bool> enabled, Func<KeyCode> key, Func<Player, InputPreviewSnapshot> read,
        InputPickerControls controls)
    {
        _enabled = enabled;
        _key = key;
        _read = read;
        _controls = controls;
    }

    /// <summary>
    /// The key toggles the picker, which opens only over a station and closes when there is none.
    /// While it is open the cursor is free and Use inserts nothing.
    /// </summary>
    public void Update()
    {
        if (_disposed || !_enabled())
        {
            _open = false;
            return;
        }
        var player = Player.m_localPlayer;
        _snapshot = player == null ? null : _read(player);
        if (Input.GetKeyDown(_key()))
            _open = !_open;
        _open &= _snapshot != null;
        if (_open)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        if (player != null)
            _controls.Observe(player, !_open);
    }

    /// <summary>
    /// Closed: the hint, when there is one. Open: the station, the press state, and each input with
    /// its counts and buttons to choose it, raise it and set or clear "Never auto-add".
    /// </summary>
    public void Draw()
    {
        if (_disposed || !_controls.Enabled())
            return;
        if (!_open)
        {
            if (_controls.Hint() is { } hint)
                GUI.Label(new Rect(Screen.width / 2f - 150f, Screen.height - 160f, 300f, 24f), hint);
            return;
        }
        GUILayout.BeginArea(new Rect(Screen.width / 2f - 260f, Screen.height / 2f - 200f, 520f, 400f));
        GUILayout.Label(Localization.instance.Localize(_snapshot.StationType) + $" ({_key()} closes)");
        GUILayout.Label("Held: " + (_controls.HeldType() ?? "none") + (_controls.Stopped() ? " (stopped, release use)" : ""));
        var preferences = _controls.Preferences();
        if (preferences == null)
            GUILayout.Label("Preferences are invalid or unavailable: insertion is blocked. Check the log/config.");
        foreach (var input in _snapshot.Items)
        {
            string id = input.Item.name;
            string name = Localization.instance.Localize(input.Item.m_itemData.m_shared.m_name);
            bool excluded = preferences?.IsExcluded(id) == true;
            GUILayout.Label($"{name}: {input.InventoryCount} carried, {input.StorageCount} in storage" +
                            (_controls.Selected() == id ? " [selected]" : "") + (excluded ? " [never auto-add]" : ""));
            if (GUILayout.Button("Choose " + name))
            {
                _controls.Select(id);
                _open = false;
            }
            if (preferences == null)
                continue;
            if (GUILayout.Button("Raise " + name))
                _controls.Save(preferences.Raise(id));
            if (GUILayout.Button((excluded ? "Allow " : "Never ") + name))
                _controls.Save(preferences.WithExcluded(id, !excluded));
        }
        GUILayout.EndArea();
    }

    public void Dispose()
    {
        _disposed = true;
        _open = false;
    }
}
