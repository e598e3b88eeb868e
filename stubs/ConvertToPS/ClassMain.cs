// Plain stand-in for the diagram designer's expression translator (VB/C# -> PowerShell-like).
// Written from this project's callers (RuleBase.convertExpression, TypeSecureTextRule); it does only
// renaming and literal mapping, not a real translation:
//   - string (and char) literals and comments are copied as they are;
//   - a token that already starts with '$' is copied unchanged;
//   - a variable (a key of 'variables') not after '.' becomes '$' + its mapped name;
//   - True/False/Nothing (VB) or true/false/null (C#) become $True/$False/$null;
//   - any other identifier that is not a keyword, not after '.', and not followed by '(' or '.'
//     is reported in unknownNames (once each, first-seen order) and copied unchanged;
//   - everything else (numbers, operators, member names, whitespace) is copied as it is.
// With isPowerShell the text is already in the target language: only '$name' tokens whose name is a
// key are renamed, and nothing is reported.
using System.Text;

namespace ConvertToPS;

public class ClassMain
{
    private enum Lang { VB, CSharp, PowerShell }

    // VB is case-insensitive. "_" is the line-continuation mark, not a name.
    private static readonly HashSet<string> VbKeywords = new(StringComparer.OrdinalIgnoreCase)
    {
        "_", "AddressOf", "And", "AndAlso", "As", "ByRef", "ByVal", "Call", "Case", "CBool", "CByte", "CChar",
        "CDate", "CDbl", "CDec", "CInt", "CLng", "CObj", "CSByte", "CShort", "CSng", "CStr", "CType",
        "CUInt", "CULng", "CUShort", "Dim", "DirectCast", "Each", "Else", "ElseIf", "End", "Function",
        "Get", "GetType", "GetXmlNamespace", "Global", "If", "In", "Is", "IsNot", "Like", "Me", "Mod",
        "MyBase", "MyClass", "New", "Not", "Of", "Or", "OrElse", "Step", "Sub", "Then", "To", "TryCast",
        "TypeOf", "With", "Xor",
        // built-in type keywords
        "Boolean", "Byte", "Char", "Date", "Decimal", "Double", "Integer", "Long", "Object", "SByte",
        "Short", "Single", "String", "UInteger", "ULong", "UShort",
        // query and anonymous-type keywords
        "Aggregate", "Ascending", "By", "Descending", "Distinct", "Equals", "From", "Group", "Into",
        "Join", "Key", "Let", "On", "Order", "Select", "Skip", "Take", "Where", "While",
    };

    private static readonly HashSet<string> CsKeywords = new(StringComparer.Ordinal)
    {
        "as", "base", "checked", "default", "delegate", "in", "is", "nameof", "new", "out", "ref",
        "sizeof", "stackalloc", "this", "throw", "typeof", "unchecked", "var", "when", "with",
        "switch", "await", "async", "and", "or", "not",
        // built-in type keywords
        "bool", "byte", "char", "decimal", "double", "dynamic", "float", "int", "long", "nint", "nuint",
        "object", "sbyte", "short", "string", "uint", "ulong", "ushort", "void",
        // query keywords
        "ascending", "by", "descending", "equals", "from", "group", "into", "join", "let", "on",
        "orderby", "select", "where",
    };

    public ClassMain()
    {
    }

    public string Convert(string expression, Dictionary<string, string> variables, bool isCSharp, bool isPowerShell, out string[] unknownNames)
    {
        unknownNames = Array.Empty<string>();
        if (expression == null)
        {
            return null;
        }

        var lang = isPowerShell ? Lang.PowerShell : isCSharp ? Lang.CSharp : Lang.VB;
        var pass = new Pass(expression, variables ?? new Dictionary<string, string>(), lang);
        string result = pass.Run();
        unknownNames = pass.Unknown.ToArray();
        return result;
    }

    /// <summary>One left-to-right walk over one expression.</summary>
    private sealed class Pass
    {
        private readonly string s;
        private readonly int n;
        private readonly Dictionary<string, string> variables;
        private readonly Lang lang;
        private readonly StringBuilder sb = new();
        private readonly HashSet<string> reported;
        private int pos;

        public readonly List<string> Unknown = new();

        public Pass(string expression, Dictionary<string, string> variables, Lang lang)
        {
            s = expression;
            n = expression.Length;
            this.variables = variables;
            this.lang = lang;
            reported = new HashSet<string>(lang == Lang.CSharp ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase);
        }

        public string Run()
        {
            while (pos < n)
            {
                char c = s[pos];
                int end = LiteralOrCommentEnd(pos);
                if (end > pos)
                {
                    Copy(end);
                }
                else if (c == '$' && pos + 1 < n && IsIdentPart(s[pos + 1]))
                {
                    DollarName();
                }
                else if (lang == Lang.PowerShell)
                {
                    // Already in the target language: only $name tokens are touched.
                    Copy(pos + 1);
                }
                else if (IsIdentStart(c))
                {
                    Identifier();
                }
                else if (char.IsDigit(c) || (lang == Lang.VB && IsVbHexOrOctal(pos)))
                {
                    // 12, 1.5, 0xFF, 10L, 1e5, and VB's &H1F / &O17 / &B101.
                    int j = pos + 1;
                    while (j < n && (IsIdentPart(s[j]) || (s[j] == '.' && j + 1 < n && char.IsDigit(s[j + 1]))))
                    {
                        j++;
                    }
                    Copy(j);
                }
                else
                {
                    Copy(pos + 1);
                }
            }
            return sb.ToString();
        }

        private void Copy(int end)
        {
            sb.Append(s, pos, end - pos);
            pos = end;
        }

        /// <summary>A '$' followed by a name: copied, except that PowerShell text renames variables.</summary>
        private void DollarName()
        {
            int start = pos + 1;
            int end = start;
            while (end < n && IsIdentPart(s[end]))
            {
                end++;
            }
            string renamed = lang == Lang.PowerShell ? LookupVariable(s[start..end]) : null;
            if (renamed != null)
            {
                sb.Append('$').Append(renamed);
                pos = end;
            }
            else
            {
                Copy(end);
            }
        }

        private void Identifier()
        {
            int start = pos;
            while (pos < n && IsIdentPart(s[pos]))
            {
                pos++;
            }
            string name = s[start..pos];
            sb.Append(MapName(name, start));
        }

        private string MapName(string name, int start)
        {
            if (FollowsDot(start))
            {
                return name; // a member name
            }

            string variable = LookupVariable(name);
            if (variable != null)
            {
                return "$" + variable;
            }

            string literal = lang == Lang.VB
                ? name.ToLowerInvariant() switch { "true" => "$True", "false" => "$False", "nothing" => "$null", _ => null }
                : name switch { "true" => "$True", "false" => "$False", "null" => "$null", _ => null };
            if (literal != null)
            {
                return literal;
            }

            bool isKeyword = lang == Lang.VB ? VbKeywords.Contains(name) : CsKeywords.Contains(name);
            char next = NextNonSpace(pos);
            if (!isKeyword && next != '(' && next != '.' && reported.Add(name))
            {
                Unknown.Add(name);
            }
            return name;
        }

        /// <summary>The mapped name of a variable, or null. C# matches exactly; VB and PowerShell ignore case.</summary>
        private string LookupVariable(string name)
        {
            if (variables.TryGetValue(name, out var value))
            {
                return value ?? name;
            }
            if (lang != Lang.CSharp)
            {
                foreach (var pair in variables)
                {
                    if (string.Equals(pair.Key, name, StringComparison.OrdinalIgnoreCase))
                    {
                        return pair.Value ?? name;
                    }
                }
            }
            return null;
        }

        /// <summary>True when the previous non-space character is a member-access '.' (not a C# '..' range).</summary>
        private bool FollowsDot(int start)
        {
            int j = start - 1;
            while (j >= 0 && char.IsWhiteSpace(s[j]))
            {
                j--;
            }
            return j >= 0 && s[j] == '.' && !(j > 0 && s[j - 1] == '.');
        }

        private char NextNonSpace(int j)
        {
            while (j < n && char.IsWhiteSpace(s[j]))
            {
                j++;
            }
            return j < n ? s[j] : '\0';
        }

        /// <summary>
        /// True for VB's &amp;H1F, &amp;O17, &amp;B101 (with an optional S/US/I/UI/L/UL suffix), so that
        /// "a &amp;Bob" (concatenation with a variable Bob) is not taken for a number.
        /// </summary>
        private bool IsVbHexOrOctal(int i)
        {
            if (s[i] != '&' || i + 1 >= n)
            {
                return false;
            }
            string digits = char.ToUpperInvariant(s[i + 1]) switch { 'H' => "0123456789ABCDEF", 'O' => "01234567", 'B' => "01", _ => null };
            int end = i + 2;
            while (end < n && IsIdentPart(s[end]))
            {
                end++;
            }
            string run = s[(i + 2)..end].ToUpperInvariant();
            foreach (var suffix in new[] { "US", "UI", "UL", "S", "I", "L" })
            {
                if (run.Length > suffix.Length && run.EndsWith(suffix, StringComparison.Ordinal))
                {
                    run = run[..^suffix.Length];
                    break;
                }
            }
            return digits != null && run.Length > 0 && run.All(digits.Contains);
        }

        /// <summary>
        /// The index just past a string/char literal or a comment that starts at i, or i when none starts there.
        /// An unterminated literal runs to the end of the text.
        /// </summary>
        private int LiteralOrCommentEnd(int i)
        {
            char c = s[i];
            char next = i + 1 < n ? s[i + 1] : '\0';
            switch (lang)
            {
                case Lang.VB:
                    if (c == '"')
                    {
                        int end = QuotedEnd(i, '\0', doubled: true);
                        // "a"c is a Char literal.
                        if (end < n && (s[end] == 'c' || s[end] == 'C') && !(end + 1 < n && IsIdentPart(s[end + 1])))
                        {
                            end++;
                        }
                        return end;
                    }
                    if (c == '\'')
                    {
                        return LineEnd(i);
                    }
                    return i;

                case Lang.CSharp:
                    if (c == '/' && next == '/')
                    {
                        return LineEnd(i);
                    }
                    if (c == '/' && next == '*')
                    {
                        int close = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                        return close < 0 ? n : close + 2;
                    }
                    int csEnd = CsLiteralEnd(i);
                    return csEnd < 0 ? i : csEnd;

                default: // PowerShell: "..." with `-escapes, '...'; a doubled quote stays inside both.
                    if (c == '"')
                    {
                        return QuotedEnd(i, '`', doubled: true);
                    }
                    if (c == '\'')
                    {
                        return QuotedEnd(i, '\0', doubled: true);
                    }
                    return i;
            }
        }

        /// <summary>
        /// The index just past a C# literal starting at i ("...", '...', @"...", $"...", $@"...", @$"..."),
        /// or -1. An interpolated string is copied whole, holes and nested strings included.
        /// </summary>
        private int CsLiteralEnd(int i)
        {
            int j = i;
            bool verbatim = false, interpolated = false;
            while (j < n && j - i < 2 && (s[j] == '@' || s[j] == '$'))
            {
                verbatim |= s[j] == '@';
                interpolated |= s[j] == '$';
                j++;
            }
            if (j < n && s[j] == '\'' && j == i)
            {
                return QuotedEnd(i, '\\', doubled: false);
            }
            if (j >= n || s[j] != '"')
            {
                return -1;
            }

            j++;
            int depth = 0; // inside an interpolation hole when > 0
            while (j < n)
            {
                char c = s[j];
                if (depth > 0)
                {
                    int nested = c == '"' || c == '\'' || c == '@' || c == '$' ? CsLiteralEnd(j) : -1;
                    if (nested > j)
                    {
                        j = nested;
                        continue;
                    }
                    depth += c == '{' ? 1 : c == '}' ? -1 : 0;
                    j++;
                }
                else if (interpolated && c == '{')
                {
                    bool escaped = j + 1 < n && s[j + 1] == '{';
                    depth += escaped ? 0 : 1;
                    j += escaped ? 2 : 1;
                }
                else if (!verbatim && c == '\\')
                {
                    j += 2;
                }
                else if (c == '"')
                {
                    if (verbatim && j + 1 < n && s[j + 1] == '"')
                    {
                        j += 2;
                        continue;
                    }
                    return j + 1;
                }
                else
                {
                    j++;
                }
            }
            return n;
        }

        /// <summary>The index just past a literal opened by the quote at i; 'escape' hides the next character.</summary>
        private int QuotedEnd(int i, char escape, bool doubled)
        {
            char quote = s[i];
            int j = i + 1;
            while (j < n)
            {
                if (escape != '\0' && s[j] == escape)
                {
                    j += 2;
                }
                else if (s[j] == quote)
                {
                    if (doubled && j + 1 < n && s[j + 1] == quote)
                    {
                        j += 2;
                        continue;
                    }
                    return j + 1;
                }
                else
                {
                    j++;
                }
            }
            return n;
        }

        private int LineEnd(int i)
        {
            int end = s.IndexOf('\n', i);
            return end < 0 ? n : end;
        }

        private static bool IsIdentStart(char c) => char.IsLetter(c) || c == '_';

        private static bool IsIdentPart(char c) => char.IsLetterOrDigit(c) || c == '_';
    }
}
