// Stand-in for the designer's model library (SherpaCore.Models), written from this project's callers:
// a block placed on a diagram, and the connections between blocks.
using System.Xml.Linq;
using Helpers;

namespace SherpaCore.Models;

/// <summary>
/// One block on a diagram: its settings copied from the palette, its id and its position.
/// </summary>
public class DesignerItem : IXmlable
{
    public Guid ID { get; }
    public ToolboxItemSettings Content { get; }
    public int Left { get; private set; }
    public int Top { get; private set; }
    public int Width => Content?.Width ?? 0;
    public int Height => Content?.Height ?? 0;
    public int Bottom => Top + Height;
    /// <summary>Whether the block has a "Next" output; a blank item has none.</summary>
    public bool CanHasNext => Content?.CanHasNext ?? false;

    private DesignerItem(ToolboxItemSettings content, Guid? id)
    {
        Content = content;
        ID = id ?? MyGuid.NewGuid();
    }

    public DesignerItem(BlocksPalette blocksPalette, string internalName) : this(blocksPalette[internalName], null)
    {
    }

    /// <exception cref="KeyNotFoundException">The palette has no block of that name.</exception>
    public static DesignerItem Create(in BlocksPalette blocksPalette, in string internalName, in Guid? id = null) =>
        new(blocksPalette[internalName], id);

    /// <summary>
    /// An item with an id and no block, as a placeholder that is removed before the diagram is written.
    /// </summary>
    public static DesignerItem CreateBlank() => new((ToolboxItemSettings)null, null);

    /// <summary>
    /// A connection from this item's output connector to the sink's input connector.
    /// </summary>
    public Connection To(in DesignerItem sink, in string sourceConnectorName = "Next", in string sinkConnectorName = "Input") =>
        To(sink.ID, sourceConnectorName, sinkConnectorName);

    public Connection To(in Guid sinkId, in string sourceConnectorName, in string sinkConnectorName) =>
        new(ID, sourceConnectorName, sinkId, sinkConnectorName);

    /// <summary>
    /// A connection from the output connector of the item <paramref name="sourceId"/> into this item.
    /// </summary>
    public Connection From(in Guid sourceId, in string sourceConnectorName, in string sinkConnectorName = "Input") =>
        new(sourceId, sourceConnectorName, ID, sinkConnectorName);

    public string ToXml(TagRenderMode renderMode)
    {
        var element = new XElement("DesignerItem",
            new XAttribute(nameof(ID), ID),
            new XAttribute(nameof(Left), Left),
            new XAttribute(nameof(Top), Top),
            new XAttribute(nameof(Width), Width),
            new XAttribute(nameof(Height), Height),
            new XAttribute(nameof(Content.InternalName), Content?.InternalName ?? ""),
            new XAttribute(nameof(Content.DisplayName), Content?.DisplayName ?? ""),
            Content?.IsCollapsedBlock == true ? new XAttribute("IsCollapsed", true) : null,
            new XElement(nameof(Content.Properties),
                Content?.Properties.Select(p => new XElement("Property",
                    new XAttribute(nameof(p.Name), p.Name),
                    p.Value is null ? null : new XAttribute(nameof(p.Value), p.Value)))));
        return element.ToString(SaveOptions.DisableFormatting);
    }

    /// <summary>
    /// Gives a layout engine write access to positions.
    /// </summary>
    public class FriendToArranger
    {
        protected static void changeTop(in DesignerItem item, Func<int, int> change) => item.Top = change(item.Top);
        protected static void changeLeft(in DesignerItem item, Func<int, int> change) => item.Left = change(item.Left);
    }
}

/// <summary>
/// A link from an output connector of one item to an input connector of another.
/// </summary>
public class Connection : IXmlable
{
    public Guid SourceID { get; }
    public string SourceConnectorName { get; }
    public Guid SinkID { get; }
    public string SinkConnectorName { get; }

    internal Connection(Guid sourceId, string sourceConnectorName, Guid sinkId, string sinkConnectorName)
    {
        SourceID = sourceId;
        SourceConnectorName = sourceConnectorName;
        SinkID = sinkId;
        SinkConnectorName = sinkConnectorName;
    }

    public string ToXml(TagRenderMode renderMode) =>
        new XElement(nameof(Connection),
            new XAttribute(nameof(SourceID), SourceID),
            new XAttribute(nameof(SourceConnectorName), SourceConnectorName),
            new XAttribute(nameof(SinkID), SinkID),
            new XAttribute(nameof(SinkConnectorName), SinkConnectorName)).ToString(SaveOptions.DisableFormatting);
}
