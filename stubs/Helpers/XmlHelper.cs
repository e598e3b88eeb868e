// Stand-in for the designer's helper library (namespace Helpers), written from this project's callers.
using System.Xml.Linq;

namespace Helpers;

/// <summary>XML helpers.</summary>
public static class XmlHelper
{
    /// <summary>
    /// The element's inner XML: its child nodes' XML text concatenated, unformatted. For a text-only
    /// element that is the text as escaped in the document ("[a &amp;lt; b]"); callers HtmlDecode it.
    /// </summary>
    public static string InnerXml(this XElement element) =>
        string.Concat(element.Nodes().Select(node => node.ToString(SaveOptions.DisableFormatting)));

    /// <summary>Same as <see cref="InnerXml(XElement)"/>; <paramref name="flag"/> is neither read nor changed.</summary>
    public static string InnerXml(this XElement element, ref bool flag) => element.InnerXml();

    /// <summary>The element's full XML text, indented.</summary>
    public static string OuterXml(this XElement element) => element.ToString();

    /// <summary><see cref="string.IsNullOrEmpty"/>, with the XAML null markup "{x:Null}" taken as null; whitespace is not empty.</summary>
    public static bool IsNullOrEmpty(in string value) => string.IsNullOrEmpty(value) || value == "{x:Null}";
}
