// Stand-in for the designer's helper library (namespace Helpers), written from this project's callers.
using System.Collections;
using System.Data;
using System.Globalization;

namespace Helpers;

/// <summary>Value conversion helpers.</summary>
public static class Helper
{
    /// <summary>A number format with "." as decimal separator (1.5 → "1.5").</summary>
    public static NumberFormatInfo DotNumberFormatInfo { get; } = NumberFormatInfo.ReadOnly(new NumberFormatInfo { NumberDecimalSeparator = "." });

    private static readonly Dictionary<string, string> delimiters = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Tab"] = "\t", ["Semicolon"] = ";", ["Comma"] = ",", ["Caret"] = "^", ["Pipe"] = "|",
    };

    /// <summary>
    /// Converts a XAML literal into <paramref name="type"/> (string, int, double, bool, ArrayList, DataTable…),
    /// using the invariant culture when <paramref name="formatProvider"/> is null. An ArrayList is read from
    /// "{a, b}" or "a, b" (items are the trimmed texts; empty text gives an empty list); a DataTable literal
    /// gives an empty table. A null value, or one already of the type, is returned as it is.
    /// </summary>
    public static object ChangeType(ref object value, ref Type type, ref IFormatProvider formatProvider)
    {
        if (value is null || type.IsInstanceOfType(value)) return value;
        if (type == typeof(ArrayList))
        {
            var text = value.ToString().Trim();
            if (text.StartsWith('{') && text.EndsWith('}')) text = text[1..^1];
            return new ArrayList(text.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries));
        }
        if (type == typeof(DataTable)) return new DataTable();
        return Convert.ChangeType(value, type, formatProvider ?? CultureInfo.InvariantCulture);
    }

    /// <summary>The boxed default value of <paramref name="type"/>: 0, false… for value types, null for reference types.</summary>
    public static object GetDefaultValue(Type type) => type.IsValueType ? Activator.CreateInstance(type) : null;

    /// <summary>
    /// UiPath CSV delimiter name (Tab, Semicolon, Comma, Caret, Pipe; any case, an optional "Delimited"
    /// suffix) → the delimiter character itself (Tab → a real tab character, valid inside a quoted
    /// string literal). An unknown name throws <see cref="ArgumentException"/>.
    /// </summary>
    public static string GetDelimeterByName(ref string delimiterName)
    {
        var name = delimiterName?.Trim() ?? "";
        if (name.EndsWith("Delimited", StringComparison.OrdinalIgnoreCase)) name = name[..^"Delimited".Length];
        return delimiters.TryGetValue(name, out var delimiter)
            ? delimiter
            : throw new ArgumentException($"Unknown CSV delimiter name '{delimiterName}'.", nameof(delimiterName));
    }
}
