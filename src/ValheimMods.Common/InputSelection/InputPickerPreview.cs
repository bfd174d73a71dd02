using System;
using UnityEngine;

namespace ValheimMods.Common.InputSelection;

/// <summary>
/// The shared input picker: opened with a key while aiming at a station's input, it lists the
/// station's inputs for choosing the next one and editing preferences.
/// </summary>
public static class InputPickerPreview
{
    public static InputPickerRegistration Register(Func<bool> enabled, Func<KeyCode> key,
        Func<Player, InputPreviewSnapshot> read, InputPickerControls controls) =>
        new(enabled, key, read, controls);
}
