// The library's caller: converts a UiPath project (project.json) into a Sherpa project, or counts
// its activities with --stats. The palette is the stand-in's Toolbox.xml, copied next to this program.
//
//   dotnet run --project example -- <project.json> <output folder> [--clean] [--collapse-todo]
//                                   [--stop-todo] [--outer-xml-todo] [--min-process N]
//   dotnet run --project example -- --stats <project.json>

using Helpers;
using UiPathCnv.Business;
using UiPathCnv.Business.Sherpa;
using UiPathCnv.Business.UiPath.Models;

// Reads the arguments as flags and paths, then either counts activities per process or converts
// the project into the output folder, printing phase markers and per-activity status counts. Exit
// codes are 0 on success, 2 for bad arguments, 1 for a missing project file and 130 after Ctrl+C.
// The console handler and Check share one volatile flag in CtrlCCancellation. ConvertStatistics
// and ActivityCounts are handed to the convertor and printed once it returns.
const string usage =
    "usage: Example <project.json> <output folder> [--clean] [--collapse-todo] [--stop-todo] [--outer-xml-todo] [--min-process N]\n" +
    "       Example --stats <project.json>";

var files = new List<string>();
bool stats = false, clean = false, collapse = false, stop = false, outerXml = false;
int minProcess = 5;
for (int i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--stats": stats = true; break;
        case "--clean": clean = true; break;
        case "--collapse-todo": collapse = true; break;
        case "--stop-todo": stop = true; break;
        case "--outer-xml-todo": outerXml = true; break;
        // "--min-process 3" sets 3 and skips "3" with i++. With no number after it, or a number
        // that does not parse, this case fails, and because the flag starts with "--" it falls to
        // the usage error.
        case "--min-process" when i + 1 < args.Length && int.TryParse(args[i + 1], out minProcess): i++; break;
        // Every non-flag argument is a path, and order decides its role: the first is the project,
        // the second the output folder.
        case var arg when !arg.StartsWith("--"): files.Add(arg); break;
        default: return Fail(usage, 2);
    }
}
// Stats mode takes exactly one path and conversion exactly two, so "--stats a.json out" is a usage
// error.
if (files.Count != (stats ? 1 : 2))
    return Fail(usage, 2);

var projectFile = files[0];
if (!File.Exists(projectFile))
    return Fail($"error: project file not found: {projectFile}", 1);

// Toolbox.xml is looked up next to the program, not in the working directory.
var palette = new SherpaCore.BlocksPalette(Path.Combine(AppContext.BaseDirectory, "Toolbox.xml"), false);
var convertor = new Convertor(palette, new Linker(), new PositionsArranger());
var cancellation = new CtrlCCancellation();
// Trailing whitespace, such as a trailing newline, is removed so the console does not get blank
// lines.
Action<string> log = line => Console.WriteLine(line.TrimEnd());

try
{
    if (stats)
    {
        var counts = new ActivityCounts();
        convertor.CollectStatistics(projectFile, log, cancellation, counts);
        counts.Print();
        return 0;
    }

    var outputFolder = files[1];
    // CreateDirectory succeeds on an existing folder.
    Directory.CreateDirectory(outputFolder);
    var settings = new ConvertSettings(
        IsCleanProjectResultFolder: clean,
        IsCollapsedToDoContainers: collapse,
        IsAddStopForToDoContainers: stop,
        IsOuterXmlAsToDoName: outerXml,
        MinToDoActivitiesCount: minProcess);
    var statistics = new ConvertStatistics();
    var result = convertor.Convert(projectFile, outputFolder, settings, log, cancellation, new ConsoleProgress(), statistics);

    Console.WriteLine();
    Console.WriteLine($"Written: {result.SherpaProjectFilePath}");
    statistics.Print();
    return 0;
}
catch (OperationCanceledException)
{
    return Fail("cancelled", 130);
}

static int Fail(string message, int exitCode)
{
    Console.Error.WriteLine(message);
    return exitCode;
}

/// <summary>Throws OperationCanceledException once Ctrl+C was pressed.</summary>
class CtrlCCancellation : ICancellationCheck
{
    /// <summary>
    /// Volatile because the Ctrl+C handler runs on a different thread from the one calling Check.
    /// </summary>
    private volatile bool _pressed;

    /// <summary>
    /// Setting e.Cancel keeps the process alive, so the next Check throws and the run ends through
    /// the catch with code 130.
    /// </summary>
    public CtrlCCancellation() => Console.CancelKeyPress += (_, e) => { e.Cancel = true; _pressed = true; };

    public void Check()
    {
        if (_pressed)
            throw new OperationCanceledException();
    }
}

/// <summary>Prints the start and end of each phase.</summary>
class ConsoleProgress : IProgessCallback
{
    public IStartEndCallback Convert { get; } = new Phase("convert");
    public IStartEndCallback Link { get; } = new Phase("link");
    public IStartEndCallback Arrangement { get; } = new Phase("arrange");
    public IStartEndCallback Save { get; } = new Phase("save");

    private class Phase(string name) : IStartEndCallback
    {
        public Action Start => () => Console.WriteLine($"-- {name}: start");
        public Action End => () => Console.WriteLine($"-- {name}: end");
    }
}

/// <summary>Counts converted activities by name and by status.</summary>
class ConvertStatistics : IConvertStatistics
{
    private readonly Dictionary<string, int> _total = new(), _converted = new(), _unconverted = new(),
        _halfConverted = new(), _commented = new(), _exception = new();

    public IReadOnlyDictionary<string, int> TotalActivitiesDic => _total;
    public IReadOnlyDictionary<string, int> ConvertedActivitiesDic => _converted;
    public IReadOnlyDictionary<string, int> UnconvertedActivitiesDic => _unconverted;
    public IReadOnlyDictionary<string, int> HalfConvertedActivitiesDic => _halfConverted;
    public IReadOnlyDictionary<string, int> CommentedActivitiesDic => _commented;
    public IReadOnlyDictionary<string, int> ExceptionActivitiesDic => _exception;

    public void Add(in XBlock xBlock, in ConvertStatusEm status)
    {
        // Any status besides the four named ones is counted as an exception.
        var byStatus = status switch
        {
            ConvertStatusEm.Ok => _converted,
            ConvertStatusEm.Unconverted => _unconverted,
            ConvertStatusEm.HalfConverted => _halfConverted,
            ConvertStatusEm.Commented => _commented,
            _ => _exception,
        };
        Count(_total, xBlock.ActivityName);
        Count(byStatus, xBlock.ActivityName);
    }

    public void Print()
    {
        Console.WriteLine($"{"activity",-24} {"total",6} {"converted",10} {"unconverted",12} {"commented",10} {"exception",10}");
        // Rows are sorted by name, and a status that a name never had shows 0 through
        // GetValueOrDefault.
        foreach (var name in _total.Keys.Order())
            Console.WriteLine($"{name,-24} {_total[name],6} {_converted.GetValueOrDefault(name),10} " +
                $"{_unconverted.GetValueOrDefault(name),12} {_commented.GetValueOrDefault(name),10} {_exception.GetValueOrDefault(name),10}");
    }

    /// <summary>
    /// GetValueOrDefault gives 0 for a name not seen yet, so its first occurrence stores 1.
    /// </summary>
    private static void Count(Dictionary<string, int> counts, string name) => counts[name] = counts.GetValueOrDefault(name) + 1;
}

/// <summary>Counts activities by name in each process.</summary>
class ActivityCounts : IStatistics
{
    private readonly Dictionary<string, Dictionary<string, int>> _processes = new();

    public void Add(in string processName, in XBlock xBlock)
    {
        // A process gets its own inner dictionary the first time its name appears.
        if (!_processes.TryGetValue(processName, out var counts))
            _processes[processName] = counts = new();
        counts[xBlock.ActivityName] = counts.GetValueOrDefault(xBlock.ActivityName) + 1;
    }

    public void Print()
    {
        // Processes are printed in dictionary order without sorting, while the activities within
        // each process are sorted by name.
        foreach (var (process, counts) in _processes)
        {
            Console.WriteLine(process);
            foreach (var (name, count) in counts.OrderBy(c => c.Key))
                Console.WriteLine($"  {name,-24} {count,4}");
        }
    }
}
