// Stand-in for the designer's model library (SherpaCore), written from this project's callers:
// the block catalogue, read from the stand-in's own plain XML palette file (Toolbox.xml).
using System.Xml.Linq;

namespace SherpaCore;

/// <summary>
/// The catalogue of diagram blocks. Each lookup hands out a new, independent copy of a block's settings.
/// </summary>
public class BlocksPalette
{
    private readonly Dictionary<string, ToolboxItemSettings> _blocks;

    /// <param name="toolboxFile">The palette file: &lt;Toolbox&gt; of &lt;Block&gt; elements with &lt;Property&gt; children.</param>
    /// <param name="loadIcons">The designer loads block icons too; the stand-in's palette has none.</param>
    public BlocksPalette(in string toolboxFile, bool loadIcons)
    {
        _blocks = XDocument.Load(toolboxFile).Root.Elements("Block")
            .Select(b => new ToolboxItemSettings(
                (string)b.Attribute("Name"),
                (string)b.Attribute("DisplayName"),
                (int)b.Attribute("Width"),
                (int)b.Attribute("Height"),
                (bool)b.Attribute("CanHasNext"),
                b.Elements("Property").Select(p => new BlockProperty((string)p.Attribute("Name"), (string)p.Attribute("Value") ?? ""))))
            .ToDictionary(s => s.InternalName);
    }

    /// <exception cref="KeyNotFoundException">The palette has no block of that name.</exception>
    public ToolboxItemSettings this[string internalName] =>
        _blocks.TryGetValue(internalName, out var settings)
            ? settings.Copy()
            : throw new KeyNotFoundException($"The palette has no block '{internalName}'.");
}

/// <summary>
/// The settings of one block: its palette entry, and the content of a block placed on a diagram.
/// </summary>
public class ToolboxItemSettings
{
    public string InternalName { get; }
    public string DisplayName { get; set; }
    public bool IsCollapsedBlock { get; set; }
    public int Width { get; }
    public int Height { get; }
    /// <summary>Whether the block has a "Next" output.</summary>
    public bool CanHasNext { get; }
    public BlockProperties Properties { get; }

    internal ToolboxItemSettings(string internalName, string displayName, int width, int height, bool canHasNext, IEnumerable<BlockProperty> properties)
    {
        InternalName = internalName;
        DisplayName = displayName;
        Width = width;
        Height = height;
        CanHasNext = canHasNext;
        Properties = new BlockProperties(internalName, properties);
    }

    internal ToolboxItemSettings Copy() =>
        new(InternalName, DisplayName, Width, Height, CanHasNext, Properties.Select(p => new BlockProperty(p.Name, p.Value)))
        {
            IsCollapsedBlock = IsCollapsedBlock
        };
}

/// <summary>
/// A block's properties in palette order, found by name.
/// </summary>
public class BlockProperties : IEnumerable<BlockProperty>
{
    private readonly string _blockName;
    private readonly List<BlockProperty> _properties;

    internal BlockProperties(string blockName, IEnumerable<BlockProperty> properties)
    {
        _blockName = blockName;
        _properties = properties.ToList();
    }

    /// <exception cref="KeyNotFoundException">The block has no property of that name.</exception>
    public BlockProperty this[string name] =>
        _properties.FirstOrDefault(p => p.Name == name)
        ?? throw new KeyNotFoundException($"The block '{_blockName}' has no property '{name}'.");

    public IEnumerator<BlockProperty> GetEnumerator() => _properties.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>
/// One property of a block; its value is the designer's expression text, or null when unset.
/// </summary>
public class BlockProperty
{
    public string Name { get; }
    public string Value { get; set; }

    internal BlockProperty(string name, string value)
    {
        Name = name;
        Value = value;
    }
}
