// Stand-in for the designer's helper library (namespace Helpers), written from this project's callers.
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Helpers;

/// <summary>
/// String extensions. <c>TrimEnd(string)</c>/<c>TrimStart(string)</c> take a <c>string</c> receiver, so with
/// <c>using Helpers</c> they bind before <c>MemoryExtensions</c>' span char-set trims (identity conversion wins).
/// </summary>
public static class StringExtentions
{
    private static readonly char[] invalidFileNameChars = Path.GetInvalidFileNameChars()
        .Concat("<>:\"/\\|?*").Concat(Enumerable.Range(0, 32).Select(i => (char)i)).Distinct().ToArray();

    /// <summary>UiPath's expression marker: "[expr]" → ("expr", true); anything else (null too) → (str, false). One bracket level.</summary>
    public static (string UnwrapedString, bool IsUnwrapped) UnwrapSqureBrakets(this string str) =>
        str is { Length: >= 2 } && str[0] == '[' && str[^1] == ']' ? (str[1..^1], true) : (str, false);

    /// <summary>Removes up to <paramref name="count"/> trailing occurrences of <paramref name="trimString"/> (ordinal).</summary>
    public static string TrimEnd(this string str, in string trimString, int count = int.MaxValue)
    {
        if (string.IsNullOrEmpty(str) || string.IsNullOrEmpty(trimString)) return str;
        var end = str.Length;
        for (var i = 0; i < count && end >= trimString.Length
             && string.CompareOrdinal(str, end - trimString.Length, trimString, 0, trimString.Length) == 0; i++)
            end -= trimString.Length;
        return str[..end];
    }

    /// <summary>Removes <paramref name="trimString"/> once from the start, if the string starts with it (ordinal).</summary>
    public static string TrimStart(this string str, in string trimString) =>
        !string.IsNullOrEmpty(trimString) && str != null && str.StartsWith(trimString, StringComparison.Ordinal) ? str[trimString.Length..] : str;

    /// <summary>Puts the string between double quotes (no escaping).</summary>
    public static string WrapWithQuotes(this string str) => "\"" + str + "\"";

    /// <summary>Upper-cases the first character ("true" → "True").</summary>
    public static string FirstCharToUpper(this string str) =>
        string.IsNullOrEmpty(str) ? str : char.ToUpperInvariant(str[0]) + str[1..];

    /// <summary>Replaces every character invalid in a file name (on any OS: &lt;&gt;:"/\|?* and control characters) with '_'.</summary>
    public static string MakeValidFilename(this string str) =>
        string.Concat(str.Select(c => invalidFileNameChars.Contains(c) ? '_' : c));

    /// <summary><see cref="string.IsNullOrEmpty"/> as an extension.</summary>
    public static bool IsNullOrEmpty(this string str) => string.IsNullOrEmpty(str);

    /// <summary>Indents an XML string (two spaces per level, no XML declaration).</summary>
    public static string XmlIdent(this string xml) => XElement.Parse(xml).ToString();

    /// <summary>Replaces every match of <paramref name="regex"/> by <paramref name="replacer"/> applied to the group's value; the text between matches is kept.</summary>
    public static string ReplaceWithGroup(this string str, Regex regex, string groupName, Func<string, string> replacer) =>
        regex.Replace(str, match => replacer(match.Groups[groupName].Value));
}
