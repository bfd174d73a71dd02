using System;
using System.Collections.Generic;
using System.Linq;

namespace ValheimMods.Common.InputSelection;

/// <summary>
/// A character's preferences for one station type, stored as "priority|exclusions": two
/// comma-separated lists of prefab IDs. Unknown IDs are kept. Edits give a new instance, so the live
/// one is replaced only once the new one is saved.
/// </summary>
public sealed class InputPreferences
{
    private InputPreferences(IEnumerable<string> priority, IEnumerable<string> exclusions)
    {
        Priority = priority.ToArray();
        Exclusions = exclusions.ToArray();
    }

    public IReadOnlyList<string> Priority { get; }
    public IReadOnlyList<string> Exclusions { get; }

    /// <summary>
    /// Blanks are trimmed and empty entries dropped; anything but exactly one "|" is a FormatException.
    /// </summary>
    public static InputPreferences Parse(string value)
    {
        var parts = value.Split('|');
        if (parts.Length != 2)
            throw new FormatException($"Expected \"priority|exclusions\" with exactly one '|', got \"{value}\".");
        return new InputPreferences(Ids(parts[0]), Ids(parts[1]));
    }

    public string Serialize() => string.Join(",", Priority) + "|" + string.Join(",", Exclusions);

    public bool IsExcluded(string id) => Exclusions.Contains(id);

    /// <summary>
    /// Moves the ID one place up the priority, adding it at the end first when it is absent.
    /// </summary>
    public InputPreferences Raise(string id)
    {
        var priority = Priority.ToList();
        if (!priority.Contains(id))
            priority.Add(id);
        int index = priority.IndexOf(id);
        if (index > 0)
            (priority[index - 1], priority[index]) = (priority[index], priority[index - 1]);
        return new InputPreferences(priority, Exclusions);
    }

    public InputPreferences WithExcluded(string id, bool excluded) =>
        new(Priority, excluded ? Exclusions.Where(other => other != id).Append(id) : Exclusions.Where(other => other != id));

    private static IEnumerable<string> Ids(string list) =>
        list.Split(',').Select(id => id.Trim()).Where(id => id.Length > 0);
}
