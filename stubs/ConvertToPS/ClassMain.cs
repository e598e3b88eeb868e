// Plain stand-in for the designer's expression translator (VB/C# -> its PowerShell-like language),
// written from this project's callers (RuleBase.convertExpression, TypeSecureTextRule). It does no real
// translation, only renaming and literal mapping:
//   - string literals are copied as they are, and so is a token that already starts with '$';
//   - a variable (a key of 'variables') not after '.' becomes '$' + its mapped name;
//   - True/False/Nothing (VB) or true/false/null (C#) become $True/$False/$null;
//   - any other identifier that is not a keyword, not after '.', and not followed by '(' or '.'
//     is reported in unknownNames (once each) and copied unchanged;
//   - everything else (numbers, operators, member names, whitespace) is copied as it is.
// With isPowerShell the text is already in the target language: only '$name' variables are renamed.
using System.Text;

namespace ConvertToPS;

public class ClassMain
{
    private static readonly HashSet<string> vbKeywords = new(StringComparer.OrdinalIgnoreCase)
    {
        "And", "AndAlso", "As", "CBool", "CDate", "CDbl", "CDec", "CInt", "CLng", "CObj", "CStr", "CType",
        "DirectCast", "From", "Function", "GetType", "If", "In", "Is", "IsNot", "Like", "Me", "Mod", "New",
        "Not", "Of", "Or", "OrElse", "TryCast", "TypeOf", "Xor",
        "Boolean", "Char", "Date", "Decimal", "Double", "Integer", "Long", "Object", "String",
    };

    private static readonly HashSet<string> csKeywords = new(StringComparer.Ordinal)
    {
        "as", "default", "in", "is", "nameof", "new", "out", "ref", "this", "typeof", "var",
        "bool", "char", "decimal", "double", "int", "long", "object", "string",
    };

    public string Convert(string expression, Dictionary<string, string> variables, bool isCSharp, bool isPowerShell, out string[] unknownNames)
    {
        var unknown = new List<string>();
        unknownNames = [];
        if (expression is null)
        {
            return null;
        }

        var comparer = isCSharp ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase;
        variables ??= [];
        // VB names ignore case: names that differ only in case share one entry of 'names',
        // so the exact spelling is looked up in 'variables' first.
        var names = new Dictionary<string, string>(comparer);
        foreach (var (key, value) in variables) names.TryAdd(key, value);
        var result = new StringBuilder();
        int i = 0;
        while (i < expression.Length)
        {
            char c = expression[i];
            int start = i;
            if (c == '"' || (c == '\'' && isPowerShell))
            {
                i = literalEnd(expression, i, isCSharp ? '\\' : isPowerShell ? '`' : '\0');
                result.Append(expression, start, i - start);
            }
            else if (c == '$' && i + 1 < expression.Length && isNamePart(expression[i + 1]))
            {
                i = nameEnd(expression, i + 1);
                var name = expression[(start + 1)..i];
                result.Append(isPowerShell && names.TryGetValue(name, out var renamed) ? "$" + renamed : "$" + name);
            }
            else if (!isPowerShell && (char.IsLetter(c) || c == '_'))
            {
                i = nameEnd(expression, i);
                result.Append(convertName(expression, start, i, variables, names, isCSharp, unknown));
            }
            else if (char.IsDigit(c))
            {
                i = nameEnd(expression, i); // a number with its suffix, e.g. 10L
                result.Append(expression, start, i - start);
            }
            else
            {
                result.Append(c);
                i++;
            }
        }

        unknownNames = unknown.ToArray();
        return result.ToString();
    }

    private static string convertName(string expression, int start, int end, Dictionary<string, string> variables, Dictionary<string, string> names, bool isCSharp, List<string> unknown)
    {
        var name = expression[start..end];
        if (previousChar(expression, start) == '.')
        {
            return name;
        }
        if (variables.TryGetValue(name, out var renamed) || names.TryGetValue(name, out renamed))
        {
            return "$" + renamed;
        }

        var literal = isCSharp
            ? name switch { "true" => "$True", "false" => "$False", "null" => "$null", _ => null }
            : name.ToLowerInvariant() switch { "true" => "$True", "false" => "$False", "nothing" => "$null", _ => null };
        if (literal is not null)
        {
            return literal;
        }

        var isKeyword = (isCSharp ? csKeywords : vbKeywords).Contains(name);
        var next = nextChar(expression, end);
        if (!isKeyword && next != '(' && next != '.' && !unknown.Contains(name, names.Comparer))
        {
            unknown.Add(name);
        }
        return name;
    }

    /// <summary>The index after the string literal that starts at <paramref name="start"/>; a doubled quote stays inside.</summary>
    private static int literalEnd(string expression, int start, char escape)
    {
        char quote = expression[start];
        int i = start + 1;
        while (i < expression.Length)
        {
            if (expression[i] == escape)
            {
                i += 2;
            }
            else if (expression[i] == quote && !(i + 1 < expression.Length && expression[i + 1] == quote))
            {
                return i + 1;
            }
            else
            {
                i += expression[i] == quote ? 2 : 1;
            }
        }
        return expression.Length;
    }

    private static int nameEnd(string expression, int i)
    {
        while (i < expression.Length && isNamePart(expression[i]))
        {
            i++;
        }
        return i;
    }

    private static bool isNamePart(char c) => char.IsLetterOrDigit(c) || c == '_';

    private static char previousChar(string expression, int i)
    {
        while (--i >= 0 && char.IsWhiteSpace(expression[i]))
        {
        }
        return i >= 0 ? expression[i] : '\0';
    }

    private static char nextChar(string expression, int i)
    {
        while (i < expression.Length && char.IsWhiteSpace(expression[i]))
        {
            i++;
        }
        return i < expression.Length ? expression[i] : '\0';
    }
}
