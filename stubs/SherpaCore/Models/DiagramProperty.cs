// Stand-in for the designer's model library (SherpaCore.Models), written from this project's callers:
// the variables of a diagram, and the enums the converter names.
using System.Globalization;
using System.Xml.Linq;
using Helpers;

namespace SherpaCore.Models;

/// <summary>
/// A variable or parameter of a process, written into its .process file; a Logical value as $True or $False.
/// </summary>
public class DiagramProperty : IXmlable
{
    public string Name { get; }
    public object Value { get; }
    public TypeInfo Type { get; }
    public bool IsGlobal { get; }
    public ParamDirectionEm Direction { get; }

    private DiagramProperty(string name, object value, TypeInfo type, bool isGlobal, ParamDirectionEm direction)
    {
        Name = name;
        Value = value;
        Type = type;
        IsGlobal = isGlobal;
        Direction = direction;
    }

    public static DiagramProperty Create(string name, object value, TypeInfo type, bool isGlobal, ParamDirectionEm direction) =>
        new(name, value, type, isGlobal, direction);

    public string ToXml(TagRenderMode renderMode) =>
        new XElement("Property",
            new XAttribute(nameof(Name), Name),
            new XAttribute(nameof(Value), Value is bool b ? (b ? "$True" : "$False") : Convert.ToString(Value, CultureInfo.InvariantCulture) ?? ""),
            new XAttribute(nameof(Type), Type.Name),
            new XAttribute(nameof(IsGlobal), IsGlobal),
            new XAttribute(nameof(Direction), Direction)).ToString(SaveOptions.DisableFormatting);

    /// <summary>
    /// A variable's .NET type and the designer's name for it (Text, Number, Logical, List, DataTable).
    /// </summary>
    public class TypeInfo(Type type, string name)
    {
        private static readonly Dictionary<Type, (string CSharp, string VisualBasic)> _langNames = new()
        {
            [typeof(string)] = ("string", "String"),
            [typeof(int)] = ("int", "Integer"),
            [typeof(double)] = ("double", "Double"),
            [typeof(bool)] = ("bool", "Boolean"),
        };

        public Type Type { get; } = type;
        public string Name { get; } = name;

        /// <summary>
        /// The type's name in the given language; a type without a keyword gets its full name.
        /// </summary>
        public string GetArgType(ExpressionLangEm lang) =>
            (lang, _langNames.TryGetValue(Type, out var names)) switch
            {
                (ExpressionLangEm.CSharp, true) => names.CSharp,
                (ExpressionLangEm.VisualBasic, true) => names.VisualBasic,
                _ => Type.FullName,
            };
    }
}

/// <summary>
/// The language of a project's expressions; a project that names none is Visual Basic.
/// </summary>
public enum ExpressionLangEm
{
    VisualBasic,
    CSharp,
    PowerShell,
}

public enum ParamDirectionEm
{
    In,
}

public enum ExceptionTypeEm
{
    AllExceptions,
}
