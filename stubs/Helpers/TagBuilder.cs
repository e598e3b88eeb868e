// Stand-in for the designer's helper library (namespace Helpers), written from this project's callers.
namespace Helpers;

/// <summary>How <see cref="TagBuilder"/> renders its tag.</summary>
public enum TagRenderMode
{
    /// <summary><c>&lt;Tag&gt;InnerHtml&lt;/Tag&gt;</c></summary>
    Normal,
    /// <summary><c>&lt;Tag /&gt;</c></summary>
    EmptyElement,
}

/// <summary>An object that writes itself as one XML element.</summary>
public interface IXmlable
{
    string ToXml(TagRenderMode renderMode);
}

/// <summary>Builds one XML element around already-rendered inner markup (no escaping).</summary>
public class TagBuilder
{
    private readonly string tagName;

    public TagBuilder(string tagName) => this.tagName = tagName;

    /// <summary>The element's content, inserted as is.</summary>
    public string InnerHtml { get; set; }

    /// <summary>Normal → <c>&lt;Tag&gt;InnerHtml&lt;/Tag&gt;</c>, EmptyElement → <c>&lt;Tag /&gt;</c>.</summary>
    public string ToString(TagRenderMode renderMode) => renderMode switch
    {
        TagRenderMode.Normal => $"<{tagName}>{InnerHtml}</{tagName}>",
        TagRenderMode.EmptyElement => $"<{tagName} />",
        _ => throw new ArgumentOutOfRangeException(nameof(renderMode)),
    };
}
