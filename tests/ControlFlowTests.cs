/*
 * Checks how the converter lays out branches, loops, flowcharts, state machines, try blocks and
 * wrapped sequences as blocks and connections in the written processes. Each test converts one
 * fixture project through Run and then walks the result, following named connectors with
 * Process.Next and finding blocks by property values. The lookup helpers use Single, so each
 * lookup also asserts that the value is unique in its process. Count reads the statistics for an
 * activity and status, and MainLine and Chain read the Start-to-end chain along Next.
 */
using System.Xml.Linq;
using UiPathCnv.Business.Sherpa;

using static UiPathCnv.Business.Tests.Process;

namespace UiPathCnv.Business.Tests;

public class ControlFlowTests
{
    private static string Value(XElement block) => Prop(block, "Value");
    /// <summary>
    /// Picks the one block of that InternalName whose property equals the value; Single throws when
    /// none or several match, so a fixture with two Logs of the same text would break every lookup
    /// of it.
    /// </summary>
    private static XElement With(Process p, string name, string prop, string value) => p.Blocks(name).Single(b => Prop(b, prop) == value);
    private static XElement Log(Process p, string value) => With(p, "Log", "Value", value);
    private static XElement If(Process p, string condition) => With(p, "IfCondition", "Condition", condition);
    /// <summary>
    /// Gives 0 for an activity and status pair never recorded, because GetValueOrDefault returns
    /// the default, so a missing activity fails an equality check instead of throwing.
    /// </summary>
    private static int Count(Conversion c, string activity, ConvertStatusEm status = ConvertStatusEm.Ok) =>
        c.Statistics.ByStatus.GetValueOrDefault((activity, status));
    /// <summary>
    /// Reads the file names of one subfolder of the first top-level folder in the .sherpa JSON, in
    /// the order they are written there; Single throws when the folder is missing or repeated.
    /// </summary>
    private static string[] Files(Conversion c, string folder) =>
        c.Sherpa["Folders"][0]["Folders"].Single(f => (string)f["Name"] == folder)["Files"].Select(f => (string)f["Name"]).ToArray();

    // The blocks after Start along "Next".
    private static IEnumerable<XElement> Chain(Process p)
    {
        // Starts after Start, so Start is not yielded, and stops at the first block with no Next
        // connection; callers drop the last block with SkipLast(1) or take a prefix, and a Next
        // cycle would never end.
        for (var item = p.Next(p.Block("Start")); item is not null; item = p.Next(item))
            yield return item;
    }

    /// <summary>
    /// With the default of 5 these settings equal Conversion.DefaultSettings; any log line carrying
    /// an exception fails the test before the process is inspected.
    /// </summary>
    private static Conversion Run(string project, int minToDoActivitiesCount = 5)
    {
        var conversion = Conversion.Run(project, new ConvertSettings(true, false, false, false, minToDoActivitiesCount));
        Assert.Empty(conversion.Errors);
        return conversion;
    }

    [Fact]
    public void IfIfElseIfAndSwitchBranchAndJoinTheNextBlock()
    {
        var c = Run("Flow_Branches");
        var p = c.Main;
        // The If is the first block after Start, and one tuple compares its InternalName,
        // DisplayName and Condition at once.
        var ifBig = p.Next(p.Block("Start"));
        Assert.Equal(("IfCondition", "If big", "$count > 1"), (InternalName(ifBig), DisplayName(ifBig), Prop(ifBig, "Condition")));
        var (then, @else) = (Log(p, "\"then\""), Log(p, "\"else\""));
        Assert.Same(then, p.Next(ifBig, "Yes"));
        Assert.Same(@else, p.Next(ifBig, "No"));
        // The Yes branch enters its block through Input and the No branch through InputLeft.
        Assert.Equal(("Input", "InputLeft"), (p.SinkConnector(ifBig, then), p.SinkConnector(ifBig, @else)));

        var grade = If(p, "$count = 1");
        Assert.Equal("Grade", DisplayName(grade));
        // Both branch tails join the next If, and the else-if is a second If on the first one's
        // No.
        Assert.All(new[] { then, @else }, tail => Assert.Same(grade, p.Next(tail)));
        Assert.Same(Log(p, "\"one\""), p.Next(grade, "Yes"));
        var elseIf = p.Next(grade, "No");
        Assert.Equal("$count = 2", Prop(elseIf, "Condition"));
        Assert.Same(Log(p, "\"two\""), p.Next(elseIf, "Yes"));
        Assert.Same(Log(p, "\"many\""), p.Next(elseIf, "No"));

        // First is needed because the fixture has two SwitchCase blocks, the named one and the one
        // read from the expression attribute.
        var @switch = p.Blocks("SwitchCase").First();
        Assert.All(new[] { "\"one\"", "\"two\"", "\"many\"" }, tail => Assert.Same(@switch, p.Next(Log(p, tail))));
        // Cases fill Condition1 onward in order, and an unused slot holds an empty string.
        Assert.Equal(("By mode", "$mode", "a", "b", ""), (DisplayName(@switch), Prop(@switch, "Statement"),
            Prop(@switch, "Condition1"), Prop(@switch, "Condition2"), Prop(@switch, "Condition3")));
        Assert.Same(Log(p, "\"is a\""), p.Next(@switch, "Yes1"));
        Assert.Equal("InputLeft", p.SinkConnector(@switch, Log(p, "\"is a\"")));
        Assert.Same(Log(p, "\"is b\""), p.Next(@switch, "Yes2"));
        Assert.Same(Log(p, "\"other\""), p.Next(@switch, "Default"));
        // Each case tail, the default included, joins the Log of "done".
        Assert.All(new[] { "\"is a\"", "\"is b\"", "\"other\"" }, tail => Assert.Same(Log(p, "\"done\""), p.Next(Log(p, tail))));
        // The expression attribute is read, an empty case gets no slot, and without a default it leads on.
        var byAttribute = p.Next(Log(p, "\"done\""));
        Assert.Equal(("$mode", "x", ""), (Prop(byAttribute, "Statement"), Prop(byAttribute, "Condition1"), Prop(byAttribute, "Condition2")));
        Assert.All(new[] { p.Next(byAttribute, "Default"), p.Next(Log(p, "\"is x\"")) }, n => Assert.Same(Log(p, "\"end\""), n));
        // One If, one IfElseIf and two Switch activities are counted as converted Ok.
        Assert.Equal((1, 1, 2), (Count(c, "If"), Count(c, "IfElseIf"), Count(c, "Switch")));
    }

    [Fact]
    public void LoopsIterateBackToTheirHeadAndBreakAndContinueAreRewired()
    {
        var c = Run("Flow_Loops");
        var p = c.Main;
        // MainLine follows only Next, so each loop head appears once and the bodies on Iteration,
        // Item, Row and Index are not listed.
        Assert.Equal(["Start", "While", "ForeachList", "ForeachRows", "For", "Log", "ReturnOrStop"], p.MainLine());

        var loop = p.Block("While");
        Assert.Equal(("Count up", "$i < 3"), (DisplayName(loop), Prop(loop, "Condition")));
        // The While body hangs off the Iteration connector and is entered through InputLeft.
        var first = p.Next(loop, "Iteration");
        Assert.Equal(("$i + 1", "InputLeft"), (Value(first), p.SinkConnector(loop, first)));
        var check = p.Next(first);
        Assert.Equal("$i = 2", Prop(check, "Condition"));
        Assert.Same(loop, p.Next(check, "No"));   // the body's tail goes back to the While
        Assert.Same(loop, p.Next(check, "Yes"));  // Continue goes to the loop head

        var each = p.Block("ForeachList");
        Assert.Equal(("$items", "$item"), (Prop(each, "Items"), Prop(each, "Item")));
        // The list loop's body starts on the Item connector, with the If that tests for "stop"
        // holding the Break.
        var stop = p.Next(each, "Item");
        Assert.Equal("$item = \"stop\"", Prop(stop, "Condition"));
        Assert.Same(p.Block("ForeachRows"), p.Next(stop, "Yes"));  // Break goes to what follows the loop
        // The Log after that If is the body's tail and leads back to the loop head.
        Assert.Same(each, p.Next(Log(p, "$item")));

        var rows = p.Block("ForeachRows");
        Assert.Equal(("$dt", "$row"), (Prop(rows, "Table"), Prop(rows, "Row")));
        Assert.Same(Log(p, "$row(0).ToString"), p.Next(rows, "Row"));
        Assert.Same(rows, p.Next(Log(p, "$row(0).ToString")));

        var repeat = p.Block("For");
        // EndIndex carries the source bound with +1 appended, so a bound of 5 is written as 5+1.
        Assert.Equal(("1", "5+1", "1", "$n"), (Prop(repeat, "StartIndex"), Prop(repeat, "EndIndex"), Prop(repeat, "Step"), Prop(repeat, "Index")));
        Assert.Same(Log(p, "$n.ToString"), p.Next(repeat, "Index"));
        Assert.Same(repeat, p.Next(Log(p, "$n.ToString")));

        Assert.Empty(p.Blocks("ToDoBlock"));  // the Continue placeholder is removed,
        Assert.Equal(13, p.Items.Count());    // and so is the Break's blank item
        // Each of the six loop and jump activities is counted once as converted Ok.
        Assert.All(new[] { "While", "ForEach", "ForEachRow", "RepeatNumberOfTimesX", "Break", "Continue" }, a => Assert.Equal(1, Count(c, a)));
    }

    [Fact]
    public void FlowchartDecisionLinksStepsAndNestedFlowchartBecomesProcess()
    {
        var c = Run("Flow_Flowchart");
        var p = c.Main;
        // The outer flowchart's steps are placed inline, straight after Start.
        Assert.Equal(["Start", "Log", "IfCondition"], p.MainLine());
        var decision = If(p, "$count < 3");
        Assert.Same(Log(p, "$count + 1"), p.Next(decision, "Yes"));
        var report = p.Next(decision, "No");
        // The decision's No calls the nested flowchart through a ProcessContainer whose
        // DiagramName is its display name in quotes.
        Assert.Equal(("ProcessContainer", "FC Report", "\"FC Report\""), (InternalName(report), DisplayName(report), Prop(report, "DiagramName")));
        // A flowchart with a Break stays inline in its loop; the tails of its last step's If lead on.
        var pick = p.Next(p.Next(report), "Iteration");
        Assert.Equal("$count > 5", Prop(pick, "Condition"));
        Assert.Same(Log(p, "\"picked\""), p.Next(Log(p, "\"small\"")));
        Assert.Equal("ReturnOrStop", InternalName(p.Next(pick, "Yes")));
        // The count variable keeps its default of 0 in Main.
        Assert.Equal("0", p.Variable("count"));

        // The nested flowchart is the only file in the processes folder.
        Assert.Equal(["FC Report.process"], Files(c, "processes"));
        var nested = c.Processes["processes/FC Report.process"];
        Assert.Equal(["Start", "Log", "IfCondition"], nested.MainLine());
        var check = If(nested, "$lines > $count");  // a condition element's ExpressionText
        var (end, flowSwitch) = (nested.Next(check, "Yes"), nested.Next(Log(nested, "\"end\"")));
        Assert.Equal(("\"end\"", "ToDoBlock"), (Value(end), InternalName(flowSwitch)));
        Assert.All(new[] { nested.Next(flowSwitch), nested.Next(check, "No") }, n => Assert.Equal("ReturnOrStop", InternalName(n)));
        // No connection is removed while linking, so each of the flowchart's links was valid.
        Assert.DoesNotContain(c.Log, l => l.StartsWith("Removed invalid connection"));
        // Each process declares only its own variables: lines in the nested one, count in Main.
        Assert.Equal(["lines"], nested.Variables.Select(v => (string)v.Attribute("Name")));  // not a property of Main
        Assert.Equal(["count"], p.Variables.Select(v => (string)v.Attribute("Name")));
        Assert.Equal(3, Count(c, "Flowchart"));
    }

    [Fact]
    public void StateMachineGetsProcessPerStateInItsFolderAndTransitionsAsIfs()
    {
        var c = Run("Flow_StateMachine");
        // The machine and each state get their own process in the StateMachine_1 folder, the
        // machine written first.
        Assert.Equal(["Machine.process", "Init.process", "Work.process", "Final.process"], Files(c, "StateMachine_1"));
        // Main reaches the machine through a single ProcessContainer.
        Assert.Equal(["Start", "ProcessContainer", "Log", "ReturnOrStop"], c.Main.MainLine());
        Assert.Equal("\"Machine\"", Prop(c.Main.Block("ProcessContainer"), "DiagramName"));

        var m = c.Processes["StateMachine_1/Machine.process"];
        // Finds a state's container in the machine's process by display name.
        XElement State(string name) => m.Blocks("ProcessContainer").Single(b => DisplayName(b) == name);
        Assert.Same(State("Init"), m.Next(m.Block("Start")));
        Assert.Equal("\"Work\"", Prop(State("Work"), "DiagramName"));
        // Work's transitions are chained Ifs: a Yes goes to its target, and a No tries the next
        // transition.
        var retry = m.Next(State("Work"));
        Assert.Equal("$tries < 3", Prop(retry, "Condition"));
        Assert.Same(State("Work"), m.Next(retry, "Yes"));
        var done = m.Next(retry, "No");
        Assert.Equal("$tries >= 3", Prop(done, "Condition"));
        Assert.Same(Log(m, "\"leaving\""), m.Next(done, "Yes"));  // the transition's action
        Assert.Same(State("Final"), m.Next(Log(m, "\"leaving\"")));
        Assert.Same(State("Work"), m.Next(done, "No"));  // no transition holds: the state runs again
        Assert.Equal("ReturnOrStop", InternalName(m.Next(State("Final"))));
        Assert.Equal("0", m.Variable("tries"));

        // A state's own process holds its activities; SkipLast drops the chain's last block.
        Assert.Equal(["$tries + 1"], Chain(c.Processes["StateMachine_1/Work.process"]).SkipLast(1).Select(Value));
        Assert.Equal(["\"final\""], Chain(c.Processes["StateMachine_1/Final.process"]).SkipLast(1).Select(Value));
        Assert.Equal(1, Count(c, "StateMachine"));
    }

    [Fact]
    public void StateRunsEntryTriggersAndExitAndChecksItsUnconditionalTransitionFirst()
    {
        var c = Run("Flow_StateMachine");
        // Init's process runs its entry, trigger and exit values in that order.
        Assert.Equal(["\"init\"", "\"wait\"", "\"bye\""], Chain(c.Processes["StateMachine_1/Init.process"]).SkipLast(1).Select(Value));

        var m = c.Processes["StateMachine_1/Machine.process"];
        var init = m.Next(m.Block("Start"));
        // The unconditional transition is checked first, as an If on $True, and its No falls to
        // the conditional one.
        var always = m.Next(init);
        Assert.Equal("$True", Prop(always, "Condition"));
        Assert.Equal("Work", DisplayName(m.Next(always, "Yes")));
        var skip = m.Next(always, "No");
        Assert.Equal("$tries > 5", Prop(skip, "Condition"));
        Assert.Equal("Final", DisplayName(m.Next(skip, "Yes")));
        // When the conditional transition fails too, the machine runs Init again.
        Assert.Same(init, m.Next(skip, "No"));
    }

    [Fact]
    public void TryCatchLeadsThroughTryCatchAndFinallyAndThrowsBecomeFullAbort()
    {
        var c = Run("Flow_TryCatch");
        var p = c.Main;
        // First and Last tell the two try blocks apart by their written order.
        var (work, more) = (p.Blocks("TryCatchContainer").First(), p.Blocks("TryCatchContainer").Last());
        Assert.Equal(("Try work", "Try more"), (DisplayName(work), DisplayName(more)));
        Assert.Same(work, p.Next(p.Block("Start")));
        (string, string, string) Abort(XElement b) => (InternalName(b), Prop(b, "ThrowException"), Prop(b, "TypeException"));

        Assert.Equal("\"try\"", Value(p.Next(work)));
        var @throw = p.Next(p.Next(work));
        Assert.Equal(("FullAbort", "\"boom\"", "System"), Abort(@throw));
        Assert.Null(p.Next(@throw));  // no stop is added after a throw
        // The Error connector leads to the catch body, which is entered through InputLeft.
        var caught = p.Next(work, "Error");
        Assert.Equal(("$ErrorMessage", "InputLeft"), (Value(caught), p.SinkConnector(work, caught)));
        Assert.Equal(("FullAbort", "$ErrorMessage", "AllExceptions"), Abort(p.Next(caught)));  // Rethrow
        // Out leads to the finally body, and the finally then leads to the next try block.
        var @finally = p.Next(work, "Out");
        Assert.Equal(("\"finally\"", "InputLeft"), (Value(@finally), p.SinkConnector(work, @finally)));
        Assert.Same(more, p.Next(@finally));

        Assert.Same(Log(p, "\"more\""), p.Next(more));
        Assert.Equal("ReturnOrStop", InternalName(p.Next(Log(p, "\"more\""))));  // a try branch ends with a stop
        Assert.Equal(("FullAbort", "", "System"), Abort(p.Next(more, "Error")));  // TerminateWorkflow
        Assert.Same(Log(p, "\"done\""), p.Next(more, "Out"));  // without a finally, Out leads on
        // Two TryCatch activities and one each of Throw, Rethrow and TerminateWorkflow are
        // counted.
        Assert.Equal(2, Count(c, "TryCatch"));
        Assert.All(new[] { "Throw", "Rethrow", "TerminateWorkflow" }, a => Assert.Equal(1, Count(c, a)));
    }

    [Theory]
    [InlineData(3, true)]
    [InlineData(4, false)]
    public void NamedSequenceIsWrappedIntoSubProcessFromMinToDoActivitiesCount(int minToDoActivitiesCount, bool wrapped)
    {
        // A minimum of 3 wraps the Prepare sequence and 4 leaves it inline, so its body is looked
        // for in Prepare.process or in Main.
        var c = Run("Flow_Wrap", minToDoActivitiesCount);
        var body = wrapped ? c.Processes["processes/Prepare.process"] : c.Main;
        // The sequence starts with the same three values wherever it is placed.
        Assert.Equal(["$note", "$total + 1", "$total.ToString"], Chain(body).Take(3).Select(Value));
        Assert.Equal("\"hi\"", body.Variable("note"));
        // total stays a Main variable in both cases, while note goes wherever the body goes.
        Assert.Equal("0", c.Main.Variable("total"));
        if (wrapped)
        {
            Assert.Equal(["Start", "ProcessContainer", "Log", "ReturnOrStop"], c.Main.MainLine());
            var container = c.Main.Block("ProcessContainer");
            Assert.Equal(("Prepare", "\"Prepare\""), (DisplayName(container), Prop(container, "DiagramName")));
            Assert.Equal(["Prepare.process"], Files(c, "processes"));
            Assert.DoesNotContain(c.Main.Variables, v => (string)v.Attribute("Name") == "note");
        }
        else
        {
            Assert.Equal(["Main.process"], c.Processes.Keys);
            // Kept inline, the sequence's Logs sit on Main's own line and no other process is
            // written.
            Assert.Equal(["Start", "Log", "Log", "Log", "Log", "ReturnOrStop"], c.Main.MainLine());
        }
    }

    [Fact]
    public void SequenceStaysInlineWhenItsNameIsIgnoredOrItHoldsABreakOfAnOuterLoop()
    {
        var c = Run("Flow_WrapKept", 3);
        var p = c.Main;
        // Only one sequence becomes a ProcessContainer; the While and its neighbours stay on
        // Main's line.
        Assert.Equal(["Start", "While", "Log", "Log", "Log", "ProcessContainer", "ReturnOrStop"], p.MainLine());
        Assert.Same(Log(p, "\"a\""), p.Next(p.Block("While"), "Iteration"));  // "Scan" stays in its loop
        Assert.Same(Log(p, "\"c\""), p.Next(Log(p, "\"b\"")));                // and its Break leaves it
        Assert.Equal(["\"c\"", "\"d\"", "\"e\""], Chain(p).Skip(1).Take(3).Select(Value));  // "Body" is an ignored name

        // Loop inside is wrapped because its Break's loop lies within it.
        Assert.Equal(["Loop inside.process"], Files(c, "processes"));  // its Break's loop is inside it
        var inside = c.Processes["processes/Loop inside.process"];
        Assert.Equal(["Start", "Log", "While", "Log", "ReturnOrStop"], inside.MainLine());
        Assert.Same(Log(inside, "\"g\""), inside.Next(inside.Block("While"), "Iteration"));
    }

    [Fact]
    public void ProcessNamesAreMadeUniqueAndNeverMain()
    {
        // Chain reaches each container through Next, and SkipLast drops the final stop.
        var c = Run("Flow_Names", 1);
        // These are the expected names in chain order; each file is its name plus .process, and
        // each DiagramName is its name in quotes.
        string[] names = ["Step", "step_1", "step_1_1", "Main_", "Savev2", "FC Part", "FC Part_1"];
        var containers = Chain(c.Main).SkipLast(1).ToList();
        Assert.Equal(names, containers.Select(DisplayName));
        Assert.Equal(names.Select(n => $"\"{n}\""), containers.Select(b => Prop(b, "DiagramName")));
        Assert.Equal(names.Select(n => n + ".process"), Files(c, "processes"));
        // The process renamed to Main_ still holds its own Log of "3".
        Assert.Equal("\"3\"", Value(c.Processes["processes/Main_.process"].Block("Log")));
    }

    [Fact]
    public void DoWhileBecomesIfAfterItsBody()
    {
        var c = Run("Flow_DoWhile");
        var p = c.Main;
        Assert.Empty(p.Blocks("While"));
        // No While block is written and no log line mentions DoWhile.
        Assert.DoesNotContain(c.Log, l => l.Contains("DoWhile"));

        // The first ends in an If without Else and is followed by a block.
        var first = p.Next(p.Block("Start"));
        Assert.Equal("$i - 1", Value(first));  // the loop is entered at its body
        var check = If(p, "$i > 0");
        Assert.Same(check, p.Next(Log(p, "\"one\"")));
        Assert.Same(check, p.Next(p.Next(first), "No"));
        Assert.Same(first, p.Next(check, "Yes"));
        // Looping back enters the body through Input, while leaving the loop enters through
        // InputLeft.
        Assert.Equal("Input", p.SinkConnector(check, first));
        var between = p.Next(check, "No");
        Assert.Equal(("\"between\"", "InputLeft"), (Value(between), p.SinkConnector(check, between)));

        // The second holds a Continue, ends in a plain block and is the last block of the process.
        var second = p.Next(between);
        Assert.Equal("$i + 1", Value(second));
        var check2 = If(p, "$i < 3");
        Assert.Same(check2, p.Next(p.Next(second), "Yes"));  // Continue goes to the condition
        Assert.Same(check2, p.Next(Log(p, "$i.ToString")));
        Assert.Same(second, p.Next(check2, "Yes"));

        // The third ends in If-Then-Break: the If's No goes to the condition, the Break and the condition's No leave.
        var third = p.Next(check2, "No");
        Assert.Equal("$i * 2", Value(third));
        var check3 = If(p, "$i < 10");
        Assert.Same(check3, p.Next(If(p, "$i = 7"), "No"));
        Assert.Same(third, p.Next(check3, "Yes"));
        // The Break and the condition's No both reach the stop at the process end.
        Assert.All(new[] { p.Next(If(p, "$i = 7"), "Yes"), p.Next(check3, "No") }, n => Assert.Equal("ReturnOrStop", InternalName(n)));
    }

    [Fact]
    public void SwitchOfMoreThanFiveCasesChainsThroughDefault()
    {
        var p = Run("Flow_SwitchMany").Main;
        var head = p.Next(p.Block("Start"));
        var more = p.Next(head, "Default");
        Assert.All(new[] { head, more }, s => Assert.Equal(("SwitchCase", "$day"), (InternalName(s), Prop(s, "Statement"))));
        // Reads the five case slots Condition1 to Condition5 of a SwitchCase.
        string[] Cases(XElement s) => Enumerable.Range(1, 5).Select(n => Prop(s, $"Condition{n}")).ToArray();
        Assert.Equal(["1", "2", "3", "4", "5"], Cases(head));
        // Seven cases fill the head's five slots and the first two of the switch chained on its
        // Default.
        Assert.Equal(["6", "7", "", "", ""], Cases(more));
        Assert.Equal(["\"1\"", "\"2\"", "\"3\"", "\"4\"", "\"5\""], Enumerable.Range(1, 5).Select(n => Value(p.Next(head, $"Yes{n}"))));
        Assert.Equal(["\"6\"", "\"7\""], new[] { "Yes1", "Yes2" }.Select(y => Value(p.Next(more, y))));
        // An empty slot gets no connection, so Next returns null.
        Assert.Null(p.Next(more, "Yes3"));
        Assert.Equal("\"none\"", Value(p.Next(more, "Default")));
        var last = p.Next(Log(p, "\"none\""));
        Assert.Equal(("Last", "ReturnOrStop"), (DisplayName(last), InternalName(p.Next(last, "Default"))));  // a last switch's empty default stops
    }

    [Fact]
    public void RepeatReadsBoundsFromExpressionAttributesAndArgumentElements()
    {
        var repeats = Run("Flow_LoopForms").Main.Blocks("For");
        // One For reads its bounds from expression attributes and the other from argument
        // elements; both EndIndex values get +1 appended.
        Assert.Equal([("$count - 2", "$count+1", "$n"), ("$count", "$count * 2+1", "$k")],
            repeats.Select(r => (Prop(r, "StartIndex"), Prop(r, "EndIndex"), Prop(r, "Index"))));
    }

    [Fact]
    public void BreakAndContinueOutsideALoopBecomeToDoBlocks()
    {
        var c = Run("Flow_LoopForms");
        var todos = Chain(c.Main).SkipWhile(b => InternalName(b) != "ToDoBlock").ToList();
        Assert.Equal(["ToDoBlock", "ToDoBlock", "ReturnOrStop"], todos.Select(InternalName));
        Assert.Equal(["Break for unknow loop", "Continue for unknow loop"], todos.Take(2).Select(DisplayName));
        // Both jumps are counted as Unconverted rather than Ok.
        Assert.Equal((1, 1), (Count(c, "Break", ConvertStatusEm.Unconverted), Count(c, "Continue", ConvertStatusEm.Unconverted)));
    }

    [Fact]
    public void TryWithoutCatchRunsIntoFinallyAndExtraCatchesBecomeToDo()
    {
        var p = Run("Flow_TryForms").Main;
        Assert.Equal(["Start", "Log", "Log", "TryCatchContainer", "Log", "ReturnOrStop"], p.MainLine());
        // The try without a catch is inlined, and its try body runs straight into its finally.
        Assert.Equal(["\"try\"", "\"finally\""], Chain(p).Take(2).Select(Value));

        var tryCatch = p.Block("TryCatchContainer");
        var caught = p.Next(tryCatch, "Error");
        Assert.Equal("$ErrorMessage", Value(caught));
        var extra = p.Next(caught);
        Assert.Equal(("ToDoBlock", "Catch`1_2"), (InternalName(extra), DisplayName(extra)));
        Assert.Same(Log(p, "\"end\""), p.Next(extra));
        Assert.Same(Log(p, "\"end\""), p.Next(tryCatch, "Out"));
        // Besides the stop that ends Main's line, one more ReturnOrStop is written.
        Assert.Equal(2, p.Blocks("ReturnOrStop").Count());
    }
}
