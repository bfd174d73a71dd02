using System.Collections.Generic;
using UnityEngine;

namespace ValheimMods.Common.InputSelection;

/// <summary>
/// What the picker shows for the station aimed at: its known accepted inputs with their counts.
/// </summary>
public sealed class InputPreviewSnapshot
{
    public InputPreviewSnapshot(Component station, string stationType, IReadOnlyList<InputPreviewItem> items)
    {
        Station = station;
        StationType = stationType;
        Items = items;
    }

    public Component Station { get; }
    public string StationType { get; }
    public IReadOnlyList<InputPreviewItem> Items { get; }
}
