using System.Xml.Linq;
using Helpers;
using Newtonsoft.Json.Linq;
using SherpaCore;
using UiPathCnv.Business;
using UiPathCnv.Business.Sherpa;
using UiPathCnv.Business.UiPath.Models;

// Convertor restarts the static MyGuid sequence per run, so conversions must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UiPathCnv.Business.Tests;

/// <summary>
/// Converts a test project from Projects/ as the designer does, and gives what a user sees:
/// the written processes, the .sherpa file, the log and the statistics.
/// </summary>
public sealed class Conversion
{
    public static readonly BlocksPalette Palette = new(Path.Combine(AppContext.BaseDirectory, "Toolbox.xml"), false);
    public static readonly ConvertSettings DefaultSettings = new(true, false, false, false, 5);

    public List<string> Log { get; } = [];
    public Statistics Statistics { get; } = new();
    public JObject Sherpa { get; private set; }
    /// <summary>Processes by path relative to the project folder, e.g. "Main.process", "processes/X.process".</summary>
    public Dictionary<string, Process> Processes { get; } = [];
    public Process Main => Processes["Main.process"];

    public static string ProjectFile(string project) => Path.Combine(AppContext.BaseDirectory, "Projects", project, "project.json");

    public static Conversion Run(string project, ConvertSettings settings = null)
    {
        var conversion = new Conversion();
        var output = Path.Combine(Path.GetTempPath(), "uipathcnv-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(output);
        try
        {
            var result = new Convertor(Palette, new Linker(), new PositionsArranger())
                .Convert(ProjectFile(project), output, settings ?? DefaultSettings, conversion.Log.Add,
                    new NoCancellation(), new NoProgress(), conversion.Statistics);
            var folder = Path.GetDirectoryName(result.SherpaProjectFilePath);
            conversion.Sherpa = JObject.Parse(File.ReadAllText(result.SherpaProjectFilePath));
            foreach (var file in Directory.GetFiles(folder, "*.process", SearchOption.AllDirectories))
                conversion.Processes[Path.GetRelativePath(folder, file).Replace('\\', '/')] = new Process(XDocument.Load(file));
        }
        finally
        {
            Directory.Delete(output, true);
        }
        return conversion;
    }

    /// <summary>The process whose file name (without folder and extension) is the given one.</summary>
    public Process Process(string name) => Processes.Single(p => Path.GetFileNameWithoutExtension(p.Key) == name).Value;

    /// <summary>Log lines that tell of a rule's exception (they carry a stack trace).</summary>
    public IEnumerable<string> Errors => Log.Where(l => l.Contains("Exception"));

    internal sealed class NoCancellation : ICancellationCheck
    {
        public void Check() { }
    }

    private sealed class NoProgress : IProgessCallback
    {
        private sealed class Phase : IStartEndCallback
        {
            public Action Start { get; } = () => { };
            public Action End { get; } = () => { };
        }
        public IStartEndCallback Convert { get; } = new Phase();
        public IStartEndCallback Link { get; } = new Phase();
        public IStartEndCallback Arrangement { get; } = new Phase();
        public IStartEndCallback Save { get; } = new Phase();
    }
}

/// <summary>Counts by activity name and status, as the caller's statistics do.</summary>
public sealed class Statistics : IConvertStatistics, IStatistics
{
    private readonly Dictionary<string, int> _total = [], _converted = [], _unconverted = [], _half = [];
    public Dictionary<(string Name, ConvertStatusEm Status), int> ByStatus { get; } = [];
    public Dictionary<(string Process, string Name), int> ByProcess { get; } = [];

    public IReadOnlyDictionary<string, int> TotalActivitiesDic => _total;
    public IReadOnlyDictionary<string, int> ConvertedActivitiesDic => _converted;
    public IReadOnlyDictionary<string, int> UnconvertedActivitiesDic => _unconverted;
    public IReadOnlyDictionary<string, int> HalfConvertedActivitiesDic => _half;

    public void Add(in XBlock xBlock, in ConvertStatusEm status)
    {
        var name = xBlock.ActivityName;
        _total[name] = _total.GetValueOrDefault(name) + 1;
        var byName = status switch { ConvertStatusEm.Ok => _converted, ConvertStatusEm.Unconverted => _unconverted, ConvertStatusEm.HalfConverted => _half, _ => null };
        if (byName is not null)
            byName[name] = byName.GetValueOrDefault(name) + 1;
        ByStatus[(name, status)] = ByStatus.GetValueOrDefault((name, status)) + 1;
    }

    public void Add(in string processName, in XBlock xBlock) =>
        ByProcess[(processName, xBlock.ActivityName)] = ByProcess.GetValueOrDefault((processName, xBlock.ActivityName)) + 1;
}

/// <summary>One written .process file: its blocks, connections and variables.</summary>
public sealed class Process(XDocument document)
{
    public XDocument Document { get; } = document;
    public IEnumerable<XElement> Items => Document.Root.Element("DesignerItems").Elements();
    public IEnumerable<XElement> Connections => Document.Root.Element("Connections").Elements();
    public IEnumerable<XElement> Variables => Document.Root.Element("Properties").Elements();

    /// <summary>The blocks of that InternalName, in the order they were written.</summary>
    public IEnumerable<XElement> Blocks(string internalName) => Items.Where(i => InternalName(i) == internalName);
    public XElement Block(string internalName) => Blocks(internalName).Single();
    public IEnumerable<string> BlockNames => Items.Select(InternalName);

    public static string InternalName(XElement block) => (string)block?.Attribute("InternalName");
    public static string DisplayName(XElement block) => (string)block.Attribute("DisplayName");

    public static string Prop(XElement block, string name) =>
        (string)block.Element("Properties").Elements().Single(p => (string)p.Attribute("Name") == name).Attribute("Value");

    /// <summary>The block that the connector <paramref name="connector"/> of <paramref name="block"/> leads to.</summary>
    public XElement Next(XElement block, string connector = "Next") =>
        Connections.Where(c => (string)c.Attribute("SourceID") == (string)block.Attribute("ID") && (string)c.Attribute("SourceConnectorName") == connector)
            .Select(c => ById((string)c.Attribute("SinkID"))).SingleOrDefault();

    /// <summary>The input connector by which <paramref name="block"/> is entered from <paramref name="source"/>.</summary>
    public string SinkConnector(XElement source, XElement block) =>
        Connections.Where(c => (string)c.Attribute("SourceID") == (string)source.Attribute("ID") && (string)c.Attribute("SinkID") == (string)block.Attribute("ID"))
            .Select(c => (string)c.Attribute("SinkConnectorName")).Single();

    /// <summary>The chain of InternalNames from Start along "Next", until a block without one.</summary>
    public IEnumerable<string> MainLine()
    {
        for (var item = Block("Start"); item is not null; item = Next(item))
            yield return InternalName(item);
    }

    public XElement ById(string id) => Items.Single(i => (string)i.Attribute("ID") == id);
    public string Variable(string name) => (string)Variables.Single(v => (string)v.Attribute("Name") == name).Attribute("Value");
}
