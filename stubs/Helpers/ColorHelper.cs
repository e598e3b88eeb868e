// Stand-in for the designer's helper library (namespace Helpers), written from this project's callers.
using System.Drawing;

namespace Helpers;

/// <summary>Colour helpers.</summary>
public static class ColorHelper
{
    /// <summary>A .NET known colour name (any case) → "#RRGGBB", e.g. "Red" → "#FF0000"; an unknown name throws <see cref="ArgumentException"/>.</summary>
    public static string ColorNameToHex(string colorName)
    {
        var color = Color.FromName(colorName ?? "");
        if (!color.IsKnownColor) throw new ArgumentException($"Unknown colour name '{colorName}'.", nameof(colorName));
        return $"#{color.R:X2}{color.G:X2}{color.B:X2}";
    }
}
