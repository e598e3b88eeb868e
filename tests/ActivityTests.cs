/*
 * Each test converts one named sample with Conversion.Run and checks the main process that comes
 * out. It checks the order of block names along the main line, chosen property values read through
 * Process.Prop, and the conversion's Errors, Log and per-status statistics. Text literals are
 * expected as quoted strings (see Q) and variables as $name. Tests share no state, and several
 * read the same "Act_Forms" sample, each picking out different blocks from it.
 */
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace UiPathCnv.Business.Tests;

/// <summary>Data tables and CSV, files and dialogs, Excel, database, log and delay, clipboard, processes and code.</summary>
public class ActivityTests
{
    /// <summary>
    /// A literal text property holds a quoted expression, so Q("Sheet1") yields "\"Sheet1\"".
    /// Expected arrays can then be written in plain text next to bare values such as "$dt", "True"
    /// or "UTF8".
    /// </summary>
    private static string Q(string text) => $"\"{text}\"";
    /// <summary>
    /// Values come back in the order the names are given, so one Assert.Equal can compare several
    /// properties of a block at once. The expected array must list values in that same order.
    /// </summary>
    private static string[] Props(XElement block, params string[] names) => names.Select(n => Process.Prop(block, n)).ToArray();

    [Fact]
    public void DataTableAndCsvActivitiesBecomeTableBlocks()
    {
        var c = Conversion.Run("Act_DataTables");
        var m = c.Main;

        Assert.Empty(c.Errors);
        // MainLine lists internal block names along the main flow from Start to ReturnOrStop.
        // Blocks inside a loop body, such as GetCellValue and SetCellValue under ForeachRows, are
        // not in it and are reached with Next below.
        Assert.Equal(["Start", "LoadCSVDataTable", "GetExcelRange", "AddColumn", "AddRow", "RemoveRow", "RemoveColumn", "SelectRows", "SortDataTable",
            "FindRow", "MergeDataTable", "DistinctDataTable", "ForeachRows", "ClearRows", "SaveCSVDataTable", "ReturnOrStop"], m.MainLine());
        Assert.Equal("Read CSV", (string)m.Block("LoadCSVDataTable").Attribute("DisplayName"));
        // A single block mixes value kinds: quoted literals for Path and Delimiter, the bare word
        // UTF8 for Encoding, and a variable for the target Table.
        Assert.Equal([Q(@"C:\in.csv"), Q(";"), "UTF8", "$dt"], Props(m.Block("LoadCSVDataTable"), "Path", "Delimiter", "Encoding", "Table"));
        Assert.Equal([Q("Sheet1"), Q("A1:C9"), "$dt2", "True"], Props(m.Block("GetExcelRange"), "Worksheet", "Range", "Result", "HasHeaders"));
        Assert.Equal([Q("Total"), Q("0"), "$dt"], Props(m.Block("AddColumn"), "Name", "DefaultValue", "Table"));
        Assert.Equal(["$dt", "{\"a\", \"1\"}"], Props(m.Block("AddRow"), "Table", "Values"));
        Assert.Equal(["0", "$dt"], Props(m.Block("RemoveRow"), "Index", "Table"));
        Assert.Equal([Q("Tmp"), "$dt"], Props(m.Block("RemoveColumn"), "IndexOrName", "Table"));
        Assert.Equal(["$dt", "True", "$res"], Props(m.Block("SelectRows"), "Table", "AsDataTable", "Rows"));
        Assert.Equal([Q("Total"), "$dt", "DESC", "$res"], Props(m.Block("SortDataTable"), "IndexOrName", "Table", "Direction", "Result"));
        Assert.Equal(["$dt", Q("Ann"), Q("Name"), "$idx"], Props(m.Block("FindRow"), "Table", "Value", "Col", "FindedIndex"));
        Assert.Equal(["$dt2", "$dt", "$dt"], Props(m.Block("MergeDataTable"), "Table", "MergedTable", "Result"));
        Assert.Equal(["$dt", "$res", "True"], Props(m.Block("DistinctDataTable"), "Table", "Result", "DistinctRows"));
        Assert.Equal(["$dt", "$row"], Props(m.Block("ForeachRows"), "Table", "Row"));
        // Next follows the connection leaving ForeachRows through its "Row" connector, which leads
        // to the first block of the loop body.
        Assert.Equal(m.Block("GetCellValue"), m.Next(m.Block("ForeachRows"), "Row"));
        // Inside the loop the current row is given as the variable $RowIndex rather than a literal
        // index.
        Assert.Equal(["$dt", "$RowIndex", Q("Name"), "$v"], Props(m.Block("GetCellValue"), "Table", "Row", "Col", "Result"));
        Assert.Equal(m.Block("SetCellValue"), m.Next(m.Block("GetCellValue")));
        Assert.Equal(["$dt", "$RowIndex", "1", "$v + \"!\""], Props(m.Block("SetCellValue"), "Table", "Row", "Col", "Value"));
        Assert.Equal("$dt2", Process.Prop(m.Block("ClearRows"), "Table"));
        Assert.Equal(["$path", Q("\t"), "$dt"], Props(m.Block("SaveCSVDataTable"), "Path", "Delimiter", "Table"));
        // Log holds one warning per value the converter could not carry over, named after the
        // source activity with a counter (ReadRange_1). Assert.Equal checks these warnings in
        // order as well as by content.
        Assert.Equal(["ReadRange_1: Property ExcelWorkbookInstance value should be manually changed!",
            "FilterDataTable_1: Property Filter value should be manually changed!"], c.Log);
    }

    [Fact]
    public void FileFolderAndDialogActivitiesBecomeItemBlocks()
    {
        var c = Conversion.Run("Act_Files");
        var m = c.Main;

        Assert.Empty(c.Errors);
        Assert.Equal(["Start", "CopyItem", "MoveItem", "CopyItem", "MoveItem", "NewTextFile", "NewFolder", "RemoveItem", "RemoveItem", "RenameItem",
            "RenameItem", "FileRead", "FileWrite", "FileAppend", "OpenFileDialog", "FolderBrowserDialog", "ReturnOrStop"], m.MainLine());
        // Names repeat on the main line, so the blocks are gathered into lists and taken by
        // position. The assertions expect index 0 to be the first occurrence along the main line.
        var copies = m.Blocks("CopyItem").ToList();
        var moves = m.Blocks("MoveItem").ToList();
        var removes = m.Blocks("RemoveItem").ToList();
        var renames = m.Blocks("RenameItem").ToList();
        Assert.Equal([Q(@"C:\a.txt"), Q(@"C:\b"), "True"], Props(copies[0], "SourcePath", "DestinationPath", "Overwrite"));
        // TypeItem tells a file operation ("File") from a folder operation ("Directory") on the
        // same block kind.
        Assert.Equal(["$path", Q(@"C:\b"), "False", "File"], Props(moves[0], "SourcePath", "DestinationPath", "Overwrite", "TypeItem"));
        Assert.Equal([Q(@"C:\src"), Q(@"C:\dst"), "True"], Props(copies[1], "SourcePath", "DestinationPath", "Overwrite"));
        Assert.Equal([Q(@"C:\dst"), "$path", "Directory"], Props(moves[1], "SourcePath", "DestinationPath", "TypeItem"));
        Assert.Equal([Q(@"C:\d"), Q("n.txt")], Props(m.Block("NewTextFile"), "Path", "FileName"));
        Assert.Equal(Q(@"C:\d\sub"), Process.Prop(m.Block("NewFolder"), "FolderName"));
        Assert.Equal([Q(@"C:\d\n.txt"), "File"], Props(removes[0], "Path", "TypeItem"));
        Assert.Equal([Q(@"C:\d\sub"), "Directory"], Props(removes[1], "Path", "TypeItem"));
        Assert.Equal([Q(@"C:\a.txt"), Q("b"), Q(".txt")], Props(renames[0], "Path", "NewName", "NewExtension"));
        Assert.Equal([Q(@"C:\d"), Q("e")], Props(renames[1], "Path", "NewName"));
        Assert.Equal([Q(@"C:\a.txt"), "$text"], Props(m.Block("FileRead"), "FileName", "Result"));
        Assert.Equal(["$path", Q("hello")], Props(m.Block("FileWrite"), "FileName", "Value"));
        Assert.Equal([Q(@"C:\log.txt"), "$text", "True"], Props(m.Block("FileAppend"), "FileName", "Value", "AsLine"));
        Assert.Equal([Q("Text|*.txt"), "$path"], Props(m.Block("OpenFileDialog"), "Filter", "Result"));
        Assert.Equal("$path", Process.Prop(m.Block("FolderBrowserDialog"), "Result"));
    }

    [Fact]
    public void ExcelScopeOpensWorksOnSavesAndClosesItsWorkbook()
    {
        var c = Conversion.Run("Act_Excel");
        var m = c.Main;

        Assert.Empty(c.Errors);
        Assert.Equal(["Start", "OpenExcelDocument", "GetExcelCellValue", "SetExcelCellValue", "GetExcelRange", "SetExcelRange", "SaveExcelDocument",
            "GetExcelCellColor", "GetExcelCellColor", "SetExcelRangeColor", "SaveExcelDocument", "CloseExcelDocument", "ReturnOrStop"], m.MainLine());
        // Skip(1).SkipLast(1) drops Start and ReturnOrStop. Every block in between, Open and Close
        // included, must name the same workbook variable, since all of them sit in one Excel
        // scope.
        Assert.All(m.Items.Skip(1).SkipLast(1), b => Assert.Equal("$ExcelWorkbook1", Process.Prop(b, "ExcelWorkbookInstance")));
        Assert.Equal([Q(@"C:\book.xlsx"), "True", "False", "True", "r", "w"],
            Props(m.Block("OpenExcelDocument"), "Path", "UseCOM", "ReadOnly", "Visible", "ReadPassword", "WritePassword"));
        Assert.Equal([Q("Sheet1"), Q("A1"), "$cell"], Props(m.Block("GetExcelCellValue"), "Worksheet", "Cell", "Result"));
        Assert.Equal([Q("Sheet1"), Q("B1"), "$cell"], Props(m.Block("SetExcelCellValue"), "Worksheet", "Cell", "Value"));
        Assert.Equal([Q("Sheet1"), Q("A1:B9"), "$dt", "True"], Props(m.Block("GetExcelRange"), "Worksheet", "Range", "Result", "HasHeaders"));
        Assert.Equal([Q("Sheet2"), Q("D1"), "$dt"], Props(m.Block("SetExcelRange"), "Worksheet", "Range", "Table"));
        Assert.Equal("Write Range", Process.DisplayName(m.Block("SetExcelRange")));
        // Both saves repeat the passwords "r" and "w" given to OpenExcelDocument, so a protected
        // workbook can be written back.
        Assert.All(m.Blocks("SaveExcelDocument"), b => Assert.Equal(["$ExcelInstance", "r", "w"], Props(b, "ExcelInstance", "ReadPassword", "WritePassword")));
        Assert.Equal([[Q("Sheet1"), Q("A1"), "$color"], [Q("Sheet1"), "$cell", "$color"]], m.Blocks("GetExcelCellColor").Select(b => Props(b, "Worksheet", "Cell", "BackColor")));
        Assert.Equal([Q("Sheet1"), Q("A1:B2"), "#FF0000"], Props(m.Block("SetExcelRangeColor"), "Worksheet", "Range", "BackColor"));
        Assert.Equal("$ExcelInstance", Process.Prop(m.Block("CloseExcelDocument"), "ExcelInstance"));
    }

    [Fact]
    public void DatabaseActivitiesUseTheConnectionVariable()
    {
        var c = Conversion.Run("Act_Database");
        var m = c.Main;

        Assert.Empty(c.Errors);
        Assert.Equal(["Start", "DatabaseCreateConnection", "DatabaseSelectQuery", "DatabaseExecuteQuery", "DatabaseCloseConnection", "ReturnOrStop"], m.MainLine());
        Assert.Equal([Q("Dsn=Shop"), "Odbc", "$conn"], Props(m.Block("DatabaseCreateConnection"), "ConnectionString", "Provider", "Connection"));
        Assert.Equal(["$conn", Q("SELECT * FROM t"), "$dt"], Props(m.Block("DatabaseSelectQuery"), "Connection", "QueryString", "Result"));
        Assert.Equal(["$conn", "$sql", "$count"], Props(m.Block("DatabaseExecuteQuery"), "Connection", "QueryString", "Result"));
        Assert.Equal("$conn", Process.Prop(m.Block("DatabaseCloseConnection"), "Connection"));
    }

    [Fact]
    public void LogWriteLineMessageBoxAndDelayBecomeDesignerBlocks()
    {
        var c = Conversion.Run("Act_Log");
        var m = c.Main;

        Assert.Empty(c.Errors);
        Assert.Equal(["Start", "Log", "Log", "MessageBox", "MessageBox", "Delay", "Delay", "Delay", "ReturnOrStop"], m.MainLine());
        var logs = m.Blocks("Log").ToList();
        Assert.Equal(["Warn", "\"Hi \" + $name"], Props(logs[0], "Level", "Value"));
        Assert.Equal(["Debug", Q("Done")], Props(logs[1], "Level", "Value"));
        // A quote inside a literal stays doubled within the quoted text. Title and Buttons that
        // the source leaves out become empty strings.
        Assert.Equal([["$name", Q("Note"), "OKCancel"], [Q("Say \"\"hi\"\""), "", ""]], m.Blocks("MessageBox").Select(b => Props(b, "Message", "Title", "Buttons")));
        // A Delay keeps its number with a Seconds or Milliseconds unit. A TimeSpan expression is
        // passed through whole with the unit "TimeSpan".
        Assert.Equal([["5", "Seconds"], ["250", "Milliseconds"], ["TimeSpan.FromSeconds($secs)", "TimeSpan"]], m.Blocks("Delay").Select(d => Props(d, "Time", "Units")));
        Assert.Empty(c.Log);
    }

    [Fact]
    public void ClipboardProcessAndInvokeCodeActivitiesBecomeBlocks()
    {
        var c = Conversion.Run("Act_Code");
        var m = c.Main;

        Assert.Empty(c.Errors);
        Assert.Equal(["Start", "SetClipboard", "GetClipboard", "StartProcess", "StopProcess", "InvokeCSharpCode", "ToDoBlock", "ReturnOrStop"], m.MainLine());
        Assert.Equal(Q("hello"), Process.Prop(m.Block("SetClipboard"), "Value"));
        Assert.Equal("$text", Process.Prop(m.Block("GetClipboard"), "Result"));
        Assert.Equal([Q(@"C:\app\run.exe"), Q(@"C:\app"), Q("-v")], Props(m.Block("StartProcess"), "FilePath", "WorkingDirectory", "ArgumentList"));
        Assert.Equal([Q("notepad"), "True"], Props(m.Block("StopProcess"), "Process", "CurrentSID"));
        var configuration = Process.Prop(m.Block("InvokeCSharpCode"), "Configuration");
        // The Configuration value is the JSON from InvokeCodeJson.Serialize wrapped in double
        // quotes. [1..^1] strips the outer quotes, and removing the backticks undoes the escape of
        // inner quotes so JObject.Parse can read it.
        var json = JObject.Parse(configuration[1..^1].Replace("`", ""));
        Assert.Equal("n = n + 1", (string)json["Code"]);
        // The argument type is the C# keyword name from TypeInfo.GetArgType ("int"), because the
        // configuration's language is C#.
        Assert.Equal(new JObject { ["Variable"] = "n", ["Argument"] = "n", ["Direction"] = "In", ["Type"] = "int" }, Assert.Single(json["Variables"]), JToken.EqualityComparer);
        Assert.Equal("Invoke Unbound: InvokeCode_2", (string)m.Block("ToDoBlock").Attribute("DisplayName"));
        // ByStatus counts conversions per (activity kind, status) pair. Here one InvokeCode is Ok
        // and the other is Unconverted.
        Assert.Equal(1, c.Statistics.ByStatus[("InvokeCode", Sherpa.ConvertStatusEm.Ok)]);
        Assert.Equal(1, c.Statistics.ByStatus[("InvokeCode", Sherpa.ConvertStatusEm.Unconverted)]);
    }

    [Fact]
    public void DataTableRulesReadArgumentElementsIndexesAndMissingValues()
    {
        var c = Conversion.Run("Act_TableForms");
        var m = c.Main;

        Assert.Empty(c.Errors);
        Assert.Equal(["Start", "AddColumn", "AddRow", "RemoveColumn", "SortDataTable", "FindRow", "ClearRows", "LoadCSVDataTable", "GetExcelRange",
            "ForeachRows", "SetCellValue", "ReturnOrStop"], m.MainLine());
        // A missing DefaultValue stays "" and not a quoted empty literal, while the column name
        // comes from a variable.
        Assert.Equal(["$col", "", "$dt"], Props(m.Block("AddColumn"), "Name", "DefaultValue", "Table"));
        Assert.Equal(["$dt", "{$col}"], Props(m.Block("AddRow"), "Table", "Values"));
        // An index given as a number stays bare ("2") rather than quoted.
        Assert.Equal("2", Process.Prop(m.Block("RemoveColumn"), "IndexOrName"));
        Assert.Equal(["$idx", "ASC", "$dt"], Props(m.Block("SortDataTable"), "IndexOrName", "Direction", "Result"));
        Assert.Equal(["$v", "0"], Props(m.Block("FindRow"), "Value", "Col"));
        Assert.Equal("$dt", Process.Prop(m.Block("ClearRows"), "Table"));
        Assert.Equal(["$sheet + \".csv\"", Q(","), "ANSI"], Props(m.Block("LoadCSVDataTable"), "Path", "Delimiter", "Encoding"));
        // With no Range given, the property is empty and HasHeaders becomes "False".
        Assert.Equal(["$sheet", "", "$dt", "False"], Props(m.Block("GetExcelRange"), "Worksheet", "Range", "Result", "HasHeaders"));
        Assert.Equal("$dt", Process.Prop(m.Block("ForeachRows"), "Table"));
        // The loop body's cell read takes its column from the $idx variable rather than a name.
        Assert.Equal(["$dt", "$RowIndex", "$idx", "$v"], Props(m.Next(m.Block("ForeachRows"), "Row"), "Table", "Row", "Col", "Result"));
        // This SetCellValue has no Table or Row value; only Col and Value are carried over.
        Assert.Equal(["", "", "$col", "$v"], Props(m.Block("SetCellValue"), "Table", "Row", "Col", "Value"));
    }

    [Fact]
    public void FileRulesReadArgumentElementsAndLeaveMissingValuesEmpty()
    {
        var c = Conversion.Run("Act_Forms");
        var m = c.Main;

        Assert.Empty(c.Errors);
        Assert.Equal([Q(@"C:\a.txt"), "$path", ""], Props(m.Block("CopyItem"), "SourcePath", "DestinationPath", "Overwrite"));
        // An empty extension stays a quoted empty literal, Q(""), unlike other missing values,
        // which are "".
        Assert.Equal([["$path", "$path", Q("")], [Q(@"C:\a.txt"), Q("b"), Q(".")]], m.Blocks("RenameItem").Select(r => Props(r, "Path", "NewName", "NewExtension")));
        Assert.Equal(["$path", "$path"], Props(m.Block("FileRead"), "FileName", "Result"));
        Assert.Equal("$path + \"!\"", Process.Prop(m.Block("FileWrite"), "Value"));
        Assert.Equal(["", "$path"], Props(m.Block("OpenFileDialog"), "Filter", "Result"));
        Assert.Equal("", Process.Prop(m.Block("NewFolder"), "FolderName"));
    }

    [Fact]
    public void NestedExcelScopeTakesTheNextWorkbookAndAutoSaveFalseLeavesOutTheSave()
    {
        var c = Conversion.Run("Act_ExcelNested");
        var m = c.Main;

        Assert.Empty(c.Errors);
        Assert.Equal(["Start", "OpenExcelDocument", "GetExcelCellValue", "OpenExcelDocument", "SetExcelCellValue", "SaveExcelDocument", "CloseExcelDocument",
            "SetExcelCellValue", "SetExcelRangeColor", "CloseExcelDocument", "ReturnOrStop"], m.MainLine());
        // Slicing off the "$ExcelWorkbook" prefix leaves the workbook number. The nested scope
        // takes 2 from its Open to its Close, and the blocks after it go back to 1. Only the inner
        // scope has a SaveExcelDocument.
        Assert.Equal(["1", "1", "2", "2", "2", "2", "1", "1", "1"],
            m.Items.Skip(1).SkipLast(1).Select(b => Process.Prop(b, "ExcelWorkbookInstance")["$ExcelWorkbook".Length..]));
        Assert.Equal(["$book", Q(@"C:\inner.xlsx")], m.Blocks("OpenExcelDocument").Select(b => Process.Prop(b, "Path")));
        // "{x:Null}" passwords are no passwords.
        Assert.All(new[] { m.Blocks("OpenExcelDocument").Last(), m.Block("SaveExcelDocument") }, b => Assert.Equal(["", ""], Props(b, "ReadPassword", "WritePassword")));
        // The same variable can serve as both the cell address and the result.
        Assert.Equal(["$cell", "$cell"], Props(m.Block("GetExcelCellValue"), "Cell", "Result"));
        Assert.Equal(["$cell", Q("done")], m.Blocks("SetExcelCellValue").Select(b => Process.Prop(b, "Value")));
        Assert.Equal("#90EE90", Process.Prop(m.Block("SetExcelRangeColor"), "BackColor"));
    }

    [Fact]
    public void DatabaseProviderNamesMapToProvidersAndConnectionsComeFromElements()
    {
        var c = Conversion.Run("Act_Forms");
        var m = c.Main;

        Assert.Empty(c.Errors);
        // Ten connections are expected, one provider each, in main-line order. Two different
        // source blocks give "SQL", and the last yields an empty Provider.
        Assert.Equal(["Odbc", "SQL", "MySQL", "Oracle", "SQLite", "Firebird", "OleDb", "PostgreSQL", "SQL", ""],
            m.Blocks("DatabaseCreateConnection").Select(b => Process.Prop(b, "Provider")));
        Assert.Equal(["$cs", "$conn"], Props(m.Blocks("DatabaseCreateConnection").First(), "ConnectionString", "Connection"));
        // The select query carries its own ConnectionString and Provider besides the shared $conn
        // variable.
        Assert.Equal([Q("Dsn=A"), "OleDb", "$conn"], Props(m.Block("DatabaseSelectQuery"), "ConnectionString", "Provider", "Connection"));
        Assert.Equal("$conn", Process.Prop(m.Block("DatabaseCloseConnection"), "Connection"));
    }

    [Fact]
    public void DelayFormatsGiveSecondsMillisecondsOrATodoAndMissingTextsStayEmpty()
    {
        var c = Conversion.Run("Act_Delays");
        var m = c.Main;

        Assert.Equal(["Start", "Delay", "Delay", "Delay", "Delay", "ToDoBlock", "Log", "MessageBox", "ReturnOrStop"], m.MainLine());
        // Four delay formats become whole seconds or milliseconds, e.g. "2500" with
        // "Milliseconds".
        Assert.Equal([["60", "Seconds"], ["1000", "Milliseconds"], ["2500", "Milliseconds"], ["123", "Milliseconds"]],
            m.Blocks("Delay").Select(d => Props(d, "Time", "Units")));
        // Exactly one error is expected, and it names the TimeSpan format that could not be read.
        Assert.Contains("Unknown TimeSpan format: 5", Assert.Single(c.Errors));
        Assert.StartsWith("Delay_5:", (string)m.Block("ToDoBlock").Attribute("DisplayName"));
        // A failed conversion is counted under the Exception status for its activity kind.
        Assert.Equal(1, c.Statistics.ByStatus[("Delay", Sherpa.ConvertStatusEm.Exception)]);
        Assert.Equal(["Debug", ""], Props(m.Block("Log"), "Level", "Value"));
        // Title is "" while Buttons is null. A property whose value is unset is written with no
        // Value attribute, which is not the same as an empty value.
        Assert.Equal([Q("Hi"), "", null], Props(m.Block("MessageBox"), "Message", "Title", "Buttons"));
    }

    [Fact]
    public void CSharpValueElementsAreDecodedAndConverted()
    {
        var c = Conversion.Run("Act_CSharp");
        var m = c.Main;

        Assert.Empty(c.Errors);
        Assert.Empty(c.Log);
        // C# operators such as && and the ternary stay as written, with variables given the $
        // prefix, and no manual-change warning is logged.
        Assert.Equal(["Trace", "$n < 3 && $n > 0"], Props(m.Block("Log"), "Level", "Value"));
        Assert.Equal(["TimeSpan.FromMilliseconds($n)", "TimeSpan"], Props(m.Block("Delay"), "Time", "Units"));
        Assert.Equal([Q("SELECT * FROM t"), "$dt"], Props(m.Block("DatabaseSelectQuery"), "QueryString", "Result"));
        Assert.Equal("$n > 1 ? \"many\" : \"one\"", Process.Prop(m.Block("SetExcelCellValue"), "Value"));
    }

    [Fact]
    public void StartProcessKillProcessAndInvokeCodeInALoopBranches()
    {
        var c = Conversion.Run("Act_Forms");
        var m = c.Main;

        Assert.Empty(c.Errors);
        // Two StartProcess blocks are expected, one with literals and one with a variable path.
        Assert.Equal([[Q("/app/run.sh"), ""], ["$exe", Q("/app")]], m.Blocks("StartProcess").Select(b => Props(b, "FilePath", "ArgumentList")));
        Assert.Equal(["", "False"], Props(m.Block("StopProcess"), "Process", "CurrentSID"));
        // The kill activity becomes StopProcess, and its process name is left for manual change,
        // hence the empty Process value and the log entry.
        Assert.Equal(["KillProcess_1: Property ProcessName value should be manually changed!"], c.Log);
        // The InvokeCSharpCode block in the loop body is reached through the For block's "Index"
        // connector.
        var code = m.Next(m.Block("For"), "Index");
        var json = JObject.Parse(Process.Prop(code, "Configuration")[1..^1].Replace("`", ""));
        // The variable "i" is bound to the code argument "k", so the two names are kept separately
        // in the configuration.
        Assert.Equal(["i", "k"], new[] { (string)json["Variables"][0]["Variable"], (string)json["Variables"][0]["Argument"] });
    }
}
