/*
 * Runs the converter on sample UiPath projects and checks the Sherpa processes it produces: block
 * order along the main line, Assign slots, process properties, log lines, errors and statistics.
 * Most tests call Conversion.Run with a project name, then read its Main or a named Process
 * through MainLine, Blocks, Next and Prop. The two helpers below turn Assign blocks and process
 * variables into tuples, so a whole set can be compared in one Assert.Equal. Two tests build a
 * Convertor directly from the shared Palette, a new Linker and a PositionsArranger. Both also
 * check that the file system is left unchanged.
 */
using System.Xml.Linq;
using Helpers;
using UiPathCnv.Business.Sherpa;

using static UiPathCnv.Business.Tests.Process;

namespace UiPathCnv.Business.Tests;

/// <summary>Variables and assignment, invoked workflows, unconverted activities, statistics, C# projects.</summary>
public class ProjectTests
{
    /// <summary>
    /// Display names put a header and its text on separate lines joined by the platform newline, so
    /// expected strings build the same separator rather than a fixed "\n".
    /// </summary>
    private static readonly string NL = Environment.NewLine;

    /// <summary>
    /// The default n of 1 reads Variable1 and Expression1. In the MultipleAssign case, an unused
    /// slot compares as a pair of empty strings.
    /// </summary>
    private static (string, string) Slot(XElement assign, int n = 1) => (Process.Prop(assign, $"Variable{n}"), Process.Prop(assign, $"Expression{n}"));
    /// <summary>
    /// ToDictionary throws on a repeated Name, so a process that kept two variables with one name
    /// fails here before any comparison. A missing Value or Type attribute casts to null.
    /// </summary>
    private static Dictionary<string, (string, string)> Properties(Process process) =>
        process.Variables.ToDictionary(v => (string)v.Attribute("Name"), v => ((string)v.Attribute("Value"), (string)v.Attribute("Type")));

    [Fact]
    public void VariablesAssignAndMultipleAssignBecomeAssignBlocksAndProcessProperties()
    {
        var conversion = Conversion.Run("Proj_Variables");

        Assert.Empty(conversion.Errors);
        var main = conversion.Main;
        // Six Assigns: three plain ones, two from the MultipleAssign overflow and one from the
        // nested scope.
        Assert.Equal(["Start", "Assign", "Assign", "Assign", "Assign", "Assign", "Assign", "ReturnOrStop"], main.MainLine());
        var assigns = main.Blocks("Assign").ToArray();
        Assert.Equal("Add one", DisplayName(assigns[0]));
        Assert.Equal(("$count", "$count + 1"), Slot(assigns[0]));
        Assert.Equal(("$userName", "\"Bob\""), Slot(assigns[1]));
        Assert.Equal(("$done", "$False"), Slot(assigns[2]));
        // ui:MultipleAssign: 11 operations fill the 10 slots of one Assign and the first of the next.
        Assert.Equal(Enumerable.Range(1, 10).Select(i => ("$total", $"$total + {i}")), Enumerable.Range(1, 10).Select(i => Slot(assigns[3], i)));
        Assert.Equal(("$total", "$total + 11"), Slot(assigns[4]));
        // The second slot of the overflow Assign stays empty, so the eleventh operation is not
        // repeated.
        Assert.Equal(("", ""), Slot(assigns[4], 2));
        // The nested scope's own "count" is renamed, and its Assign uses the renamed variable.
        Assert.Equal(("$count_1", "$count_1 + 10"), Slot(assigns[5]));
        // Log is compared as a whole list, so any additional log line also fails the test.
        Assert.Equal(["Dublicate varible name. Renamed: count -> count_1"], conversion.Log);
        Assert.Equal(new Dictionary<string, (string, string)>
        {
            // Each entry is the variable's default value and its Sherpa type. "table" has an empty
            // default.
            ["count"] = ("3", "Number"),
            ["count_1"] = ("$userName.Length", "Number"),
            ["userName"] = ("\"Ann\"", "Text"),
            ["done"] = ("$True", "Logical"),
            ["total"] = ("0", "Number"),
            ["table"] = ("", "DataTable"),
        }, Properties(main));
    }

    [Fact]
    public void InvokedWorkflowBecomesOneSharedProcessWithArgumentsAssignedAroundEachCall()
    {
        var conversion = Conversion.Run("Proj_Invoke");

        Assert.Empty(conversion.Errors);
        var main = conversion.Main;
        // Each call is wrapped by Assigns: the In argument is set before the ProcessContainer and
        // the Out argument is read after it. Two calls give four Assigns.
        Assert.Equal(["Start", "Assign", "ProcessContainer", "Assign", "Assign", "ProcessContainer", "Assign", "ReturnOrStop"], main.MainLine());
        var assigns = main.Blocks("Assign").ToArray();
        // Workflow arguments appear under their renamed "_f1" names in the caller as well.
        Assert.Equal(("$number_f1", "$count + 1"), Slot(assigns[0]));
        Assert.Equal(("$text", "$report_f1"), Slot(assigns[1]));
        Assert.Equal(("$number_f1", "$count"), Slot(assigns[2]));
        Assert.Equal(("$text", "$report_f1"), Slot(assigns[3]));
        // Both containers point at the same diagram, so the workflow is emitted as one process.
        Assert.All(main.Blocks("ProcessContainer"), c => Assert.Equal("\"WF1 Report\"", Process.Prop(c, "DiagramName")));
        // Main keeps only its own variables; the argument variables belong to the invoked process.
        Assert.Equal(["count", "text"], Properties(main).Keys.Order());

        Assert.Equal(["Main.process", "processes/WF1 Report.process"], conversion.Processes.Keys.Order());
        // Walks the project description: first folder, its "processes" subfolder, then its single
        // file. Single throws if the process were listed twice.
        Assert.Equal("WF1 Report.process", (string)conversion.Sherpa["Folders"][0]["Folders"].Single(f => (string)f["Name"] == "processes")["Files"].Single()["Name"]);
        var report = conversion.Process("WF1 Report");
        Assert.Equal(["Start", "Assign", "Assign", "ReturnOrStop"], report.MainLine());
        Assert.Equal(("$prefix_f1", "\"No. \""), Slot(report.Blocks("Assign").First()));
        Assert.Equal(("$report_f1", "$prefix_f1 + $number_f1.ToString"), Slot(report.Blocks("Assign").Last()));
        Assert.Equal(new Dictionary<string, (string, string)>
        {
            ["number_f1"] = ("", "Number"),
            ["report_f1"] = ("", "Text"),
            ["prefix_f1"] = ("\"No. \"", "Text"),
        }, Properties(report));
        // Converted once for both calls.
        Assert.Equal(["number -> number_f1", "report -> report_f1", "prefix -> prefix_f1"],
            conversion.Log.Select(l => l.Replace("Workflow varible name. Renamed: ", "")));
        // Only one Assign activity is counted as Ok, while six Assign blocks appear across both
        // processes. The count therefore follows converted activities, not output blocks.
        Assert.Equal(1, conversion.Statistics.ByStatus[("Assign", ConvertStatusEm.Ok)]);
    }

    [Fact]
    public void CallerVariableAndWorkflowArgumentDifferingOnlyInCaseKeepTheirOwnNames()
    {
        // VB names ignore case: "filePath" of Main and the argument "FilePath" must not clash in the expression translator.
        var conversion = Conversion.Run("Proj_InvokeCase");

        Assert.Empty(conversion.Errors);
        // The first call binds the argument from Main's variable, whose name differs only in case.
        Assert.Equal(("$FilePath_f1", "$filePath"), Slot(conversion.Main.Blocks("Assign").First()));
        Assert.Equal(("$FilePath_f1", "\"b.txt\""), Slot(conversion.Main.Blocks("Assign").Last()));  // a text literal is quoted
        // Main's Log still refers to Main's own variable, and the workflow's Log to the renamed
        // argument.
        Assert.Equal("$filePath", Process.Prop(conversion.Main.Block("Log"), "Value"));
        Assert.Equal("$FilePath_f1", Process.Prop(conversion.Process("WF1 A").Block("Log"), "Value"));
    }

    [Fact]
    public void UnknownActivityBecomesToDoBlockAndUnknownContainerCollapseContainer()
    {
        var conversion = Conversion.Run("Proj_ToDo");

        Assert.Empty(conversion.Errors);
        var main = conversion.Main;
        // Next leads into a container's first child; the wrapper elements become containers of their own.
        Assert.Equal(["Start", "ToDoBlock", "CollapseContainer", "CollapseContainer", "CollapseContainer", "Log"], main.MainLine());
        // Without settings, an unknown activity's name is "Unknown:", a newline, then its display
        // name and id.
        Assert.Equal($"Unknown:{NL}Ask name: InputDialog_1", DisplayName(main.Blocks("ToDoBlock").First()));
        var containers = main.Blocks("CollapseContainer").ToArray();
        Assert.Equal(["Unknown: Retry: RetryScope_1", "Unknown: RetryScope.ActivityBody", "Unknown: ActivityAction"], containers.Select(DisplayName));
        // With default settings the attribute is absent rather than set to false.
        Assert.All(containers, c => Assert.Null(c.Attribute("IsCollapsed")));
        Assert.Equal("\"try\"", Process.Prop(main.Blocks("Log").First(), "Value"));
        // "Try" is the last block inside the innermost container, so it has no Next of its own.
        Assert.Null(main.Next(main.Blocks("Log").First()));
        Assert.All(containers.Skip(1), c => Assert.Null(main.Next(c, "Out")));  // inner containers leave through the outer one
        // The container leaves through Out to the next block.
        var after = main.Next(containers[0], "Out");
        Assert.Equal("CommentOut_1", DisplayName(after).Split(' ').Last());
        Assert.Equal("InputLeft", main.SinkConnector(containers[0], after));
        Assert.Equal(1, conversion.Statistics.ByStatus[("InputDialog", ConvertStatusEm.Unconverted)]);
        Assert.Equal(1, conversion.Statistics.ByStatus[("RetryScope", ConvertStatusEm.Unconverted)]);
        // A container that ends the process leaves through Out into the stop's only input.
        var atEnd = Conversion.Run("Proj_ToDoAtEnd").Main;
        Assert.Equal("Input", atEnd.SinkConnector(atEnd.Blocks("CollapseContainer").First(), atEnd.Block("ReturnOrStop")));
    }

    [Fact]
    public void ToDoSettingsCollapseContainersAddStopsAndNameToDoBlocksByOuterXml()
    {
        var conversion = Conversion.Run("Proj_ToDo", new ConvertSettings(true, true, true, true, 5));

        Assert.Empty(conversion.Errors);
        var main = conversion.Main;
        var containers = main.Blocks("CollapseContainer").ToArray();
        Assert.All(containers, c => Assert.Equal("true", (string)c.Attribute("IsCollapsed")));
        // A ReturnOrStop closes each of the three containers, besides the process's own.
        Assert.Equal(4, main.Blocks("ReturnOrStop").Count());
        // With stops added, "Try" now leads into a ReturnOrStop instead of ending the chain.
        Assert.Equal("ReturnOrStop", InternalName(main.Next(main.Blocks("Log").First())));
        Assert.Equal("ReturnOrStop", InternalName(main.Next(containers[2], "Out")));
        Assert.Equal("Unknown: Retry: RetryScope_1", DisplayName(containers[0]));
        var toDos = main.Blocks("ToDoBlock").ToArray();
        Assert.StartsWith($"Unknown:{NL}<ui:InputDialog DisplayName=\"Ask name\" Title=\"Name\"", DisplayName(toDos[0]));
        Assert.StartsWith($"CommentOut (ignored activites):{NL}<ui:CommentOut DisplayName=\"Old step\"", DisplayName(toDos[1]));
        // The outer XML includes the commented-out content, so the inner log text shows up in the
        // name.
        Assert.Contains("Old log", DisplayName(toDos[1]));
        Assert.Same(toDos[1], main.Next(containers[0], "Out"));
    }

    [Fact]
    public void CommentOutBecomesOneCommentedToDoBlockAndItsContentIsSkipped()
    {
        var conversion = Conversion.Run("Proj_ToDo");

        Assert.Empty(conversion.Errors);
        var main = conversion.Main;
        var toDo = main.Blocks("ToDoBlock").Last();
        Assert.Equal($"CommentOut (ignored activites):{NL}Old step: CommentOut_1", DisplayName(toDo));
        // Exactly one log line is written for the skipped CommentOut.
        Assert.Equal(["Skipping Commented Out activity: CommentOut_1."], conversion.Log);
        Assert.Equal(1, conversion.Statistics.ByStatus[("CommentOut", ConvertStatusEm.Commented)]);
        // Only the two live logs become Log blocks; the one under CommentOut produces no block.
        Assert.Equal(["Try", "Done"], main.Blocks("Log").Select(DisplayName));
        // The log under CommentOut is not counted as Ok either.
        Assert.Equal(2, conversion.Statistics.ByStatus[("LogMessage", ConvertStatusEm.Ok)]);
        Assert.Equal("Done", DisplayName(main.Next(toDo)));
    }

    [Fact]
    public void CollectStatisticsCountsMainActivitiesWithoutCatchOrCommentedContentAndWritesNothing()
    {
        // The directory listing is taken before the run so it can be compared afterwards.
        var project = Conversion.ProjectFile("Proj_Statistics");
        var files = Directory.GetFileSystemEntries(Path.GetDirectoryName(project));
        var statistics = new Statistics();
        var log = new List<string>();

        // CollectStatistics receives the log through a delegate and fills the given Statistics.
        new Convertor(Conversion.Palette, new Linker(), new PositionsArranger())
            .CollectStatistics(project, log.Add, new Conversion.NoCancellation(), statistics);

        // The empty Sequence is skipped, the Catch is not reported (its LogMessage is), nothing below the CommentOut is visited.
        Assert.Equal(new Dictionary<(string, string), int>
        {
            [("Main", "Sequence")] = 1,
            [("Main", "TryCatch")] = 1,
            [("Main", "LogMessage")] = 3,
            [("Main", "CommentOut")] = 1,
        }, statistics.ByProcess);
        // A statistics-only run of this project logs nothing, not even the CommentOut skip
        // message.
        Assert.Empty(log);
        // Both listings come from the same unchanged directory, so an equal sequence means no file
        // was added or removed.
        Assert.Equal(files, Directory.GetFileSystemEntries(Path.GetDirectoryName(project)));
    }

    [Fact]
    public void CSharpProjectReadsCSharpValuesAndReferences()
    {
        var conversion = Conversion.Run("Proj_CSharp");

        // "unknow" matches both the unknown-name and unknown-argument-type log lines seen in other
        // tests.
        Assert.DoesNotContain(conversion.Log, l => l.Contains("unknow"));
        var main = conversion.Main;
        Assert.Equal(["Start", "Assign", "Log", "Assign", "ProcessContainer", "Assign", "ReturnOrStop"], main.MainLine());
        // Values of C# elements are expressions without brackets, also in an invoke's arguments.
        Assert.Equal([("$count", "$count + 1"), ("$in_Name_f1", "$count.ToString()"), ("$count", "$out_Len_f1")], main.Blocks("Assign").Select(a => Slot(a)));
        // A C# conditional expression is kept as a ternary, with variables prefixed by "$".
        Assert.Equal("$ready ? \"Count: \" + $count.ToString() : $null", Process.Prop(main.Block("Log"), "Value"));
        Assert.Equal(new Dictionary<string, (string, string)> { ["count"] = ("3", "Number"), ["ready"] = ("$True", "Logical") }, Properties(main));
    }

    /// <summary>
    /// Passes when SherpaXmlTest1 returns without throwing on the Toolbox.xml copied next to the
    /// test assembly.
    /// </summary>
    [Fact]
    public void PaletteLookupsGiveIndependentCopies() =>
        // Ends with Debugger.Break(), which does nothing on Linux without an attached debugger.
        Research.ActualResearch.SherpaXmlTest1(Path.Combine(AppContext.BaseDirectory, "Toolbox.xml"));

    [Fact]
    public void WorkflowArgumentsThatCannotBeBoundOrReadAreLogged()
    {
        var conversion = Conversion.Run("Proj_InvokeFaults");

        var notify = conversion.Process("WF1 Notify");
        // Keys are compared in order: the order of the workflow's arguments, after renaming.
        Assert.Equal(["message_f1", "level_f1", "sent_f1"], Properties(notify).Keys);
        // The x:String property is skipped silently; the unknown type syntax puts a ToDo of the file first.
        Assert.Equal(["Start", "ToDoBlock", "Log", "ReturnOrStop"], notify.MainLine());
        Assert.Equal("Activity", DisplayName(notify.Block("ToDoBlock")));
        Assert.Single(conversion.Log, l => l.EndsWith("Notify.xaml: unknow Workflow argument type syntax: scg:List(x:String)"));
        // The log names the invoke's id, then the workflow path in parentheses, then the argument.
        Assert.Single(conversion.Log, l => l.StartsWith("InvokeWorkflowFile_1 (") && l.EndsWith("Notify.xaml): cannot bind Workflow argument: level"));
        Assert.Single(conversion.Log, l => l.StartsWith("InvokeWorkflowFile_1 (") && l.EndsWith("Notify.xaml): cannot bind Workflow argument: sent"));
        // Only the bound In argument is assigned; no Assign follows the call.
        var call = conversion.Main.Block("ProcessContainer");
        // Start leads straight to the Assign of the one bound In argument.
        Assert.Equal("Assign", InternalName(conversion.Main.Next(conversion.Main.Block("Start"))));
        Assert.Equal(("$message_f1", "\"Hi \" + userName"), Slot(conversion.Main.Block("Assign")));
        Assert.Equal("ToDoBlock", InternalName(conversion.Main.Next(call)));
    }

    [Fact]
    public void UndeclaredNameInExpressionIsLoggedAndKept()
    {
        var conversion = Conversion.Run("Proj_InvokeFaults");

        // This Single overload needs exactly one log line equal to the given text.
        Assert.Single(conversion.Log, "The expression [\"Hi \" + userName] contains unknow name(s): userName");
        // The unknown name is kept as written, without the "$" prefix.
        Assert.Equal("\"Hi \" + userName", Process.Prop(conversion.Main.Block("Assign"), "Expression1"));
    }

    [Fact]
    public void RuleExceptionBecomesErrorToDoBlockAndTheRunGoesOn()
    {
        var conversion = Conversion.Run("Proj_InvokeFaults");

        // Assert.Single also returns the element, here the only error text.
        var error = Assert.Single(conversion.Errors);
        Assert.StartsWith($"InvokeWorkflowFile_2:{NL}  System.IO.FileNotFoundException", error);
        var toDo = conversion.Main.Blocks("ToDoBlock").Single();
        Assert.StartsWith($"InvokeWorkflowFile_2:{NL}  System.IO.FileNotFoundException", DisplayName(toDo));
        Assert.Equal("ReturnOrStop", InternalName(conversion.Main.Next(toDo)));
        Assert.Equal(1, conversion.Statistics.ByStatus[("InvokeWorkflowFile", ConvertStatusEm.Exception)]);
        // The same activity type is counted once as Exception and once as Ok, one for each invoke.
        Assert.Equal(1, conversion.Statistics.ByStatus[("InvokeWorkflowFile", ConvertStatusEm.Ok)]);
    }

    [Fact]
    public void MissingProjectFileFailsAndWritesNothing()
    {
        // A fresh temporary directory, so any entry found in it afterwards comes from Convert.
        var output = Directory.CreateTempSubdirectory("uipathcnv-t2-").FullName;
        var log = new List<string>();
        try
        {
            // For this project name, Convert throws AssertionException instead of returning.
            Assert.Throws<AssertionException>(() => new Convertor(Conversion.Palette, new Linker(), new PositionsArranger())
                .Convert(Conversion.ProjectFile("Proj_None"), output, Conversion.DefaultSettings, log.Add,
                    new Conversion.NoCancellation(), null, new Statistics()));
            Assert.Empty(Directory.EnumerateFileSystemEntries(output));
            Assert.Empty(log);
        }
        finally
        {
            // Deleted recursively in finally, so the temporary directory is removed even when an
            // assertion fails.
            Directory.Delete(output, true);
        }
    }
}
