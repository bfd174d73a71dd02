using System;

namespace ValheimMods.Common;

/// <summary>
/// The storage search radius, in meters, kept within the range the setting allows.
/// </summary>
public static class StorageRange
{
    public const float Minimum = 1f;
    public const float Maximum = 100f;

    public static float Clamp(float radius) => Math.Clamp(radius, Minimum, Maximum);
}
