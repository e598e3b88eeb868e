/*
 * Converts the Int_* projects and checks the mail, desktop UI, browser and Orchestrator blocks
 * that come out. Tests read blocks by InternalName or display name and compare property values
 * with Has, which puts all expected pairs in one assertion. Scope tests check the ProcessID
 * variable each block gets and the selector prefix it inherits. Log tests compare the exact list
 * of manual-change warnings that Manual builds.
 */
using System.Xml.Linq;

namespace UiPathCnv.Business.Tests;

/// <summary>Mail, desktop UI, browser and Orchestrator activities (projects Int_*).</summary>
public class IntegrationTests
{
    /// <summary>
    /// Multi-line values are written with the platform newline, so expected selectors and
    /// dictionaries are built with it.
    /// </summary>
    private static readonly string NL = Environment.NewLine;

    /// <summary>
    /// Single throws when two items share the display name, so every name used here must be unique
    /// in Main.
    /// </summary>
    private static XElement Named(Process process, string displayName) =>
        process.Items.Single(i => Process.DisplayName(i) == displayName);

    /// <summary>
    /// Builds the actual pairs in the expected order, so one failing diff shows every property that
    /// differs.
    /// </summary>
    private static void Has(XElement block, params (string Name, string Value)[] expected) =>
        Assert.Equal(expected, expected.Select(e => (e.Name, Process.Prop(block, e.Name))));

    /// <summary>
    /// Builds a warning line, prefixed by the activity's id, for a property the user must edit; the
    /// default text is the queue GUID warning.
    /// </summary>
    private static string Manual(string idRef, string what = "Queue GUID value should be manually changed!") => $"{idRef}: Property {what}";

    [Fact]
    public void MailActivitiesBecomeMailBlocks()
    {
        var conversion = Conversion.Run("Int_Mail");
        var main = conversion.Main;

        Assert.Empty(conversion.Errors);
        // The mail activities log nothing, not even warnings.
        Assert.Empty(conversion.Log);
        Assert.Equal(["Start", "SendMailMessage", "SendOutlookMailMessage", "GetOutlookMailMessages", "MoveOutlookMessage",
            "SaveMailFromOutlookMessage", "GetIMAPMailMessages", "MoveIMAPMailMessage", "GetPOP3MailMessages", "SaveMailMessage",
            "SaveAttachment", "ReturnOrStop"], main.MainLine());
        // Times are written as milliseconds divided by 1000, quotes inside strings are doubled,
        // and attachments are joined with commas.
        Has(main.Block("SendMailMessage"), ("Login", "\"bot@x.com\""), ("Password", "$pwd"), ("Server", "\"smtp.x.com\""), ("Port", "587"),
            ("Timeout", "30000 / 1000"), ("UseSSL", "False"), ("MailFrom", "\"bot@x.com\""), ("NameFrom", "\"Bot\""), ("MailTo", "$to"),
            ("Subject", "\"Hi \"\"Bot\"\"\""), ("Body", "\"Say \"\"ok\"\"\""), ("MailToCC", "\"c@x.com\""), ("MailToBCC", "\"b@x.com\""),
            ("Attachments", "\"C:\\a.txt\", \"C:\\b.txt\""), ("IsBodyHtml", "True"));
        Has(main.Block("SendOutlookMailMessage"), ("AccountName", "\"me@x.com\""), ("MailTo", "$to"), ("MailSubject", "\"Report\""),
            ("MailText", "\"Done\""), ("MailToCC", "\"c@x.com\""), ("MailToBCC", "\"b@x.com\""), ("Attachments", "$files"), ("IsBodyHtml", "False"));
        Has(main.Block("GetOutlookMailMessages"), ("EmailAddress", "\"me@x.com\""), ("FolderName", "\"Inbox\""), ("Count", "5"),
            ("OnlyUnread", "True"), ("SetReaded", "False"), ("Result", "$mails"));
        Has(main.Block("MoveOutlookMessage"), ("EmailAddress", "\"me@x.com\""), ("TargetFolderName", "\"Done\""), ("EmailMessage", "$mail"));
        Has(main.Block("SaveMailFromOutlookMessage"), ("LocalPath", "\"C:\\mails\""), ("EmailItem", "$mail"));
        Has(main.Block("GetIMAPMailMessages"), ("Server", "\"imap.x.com\""), ("Port", "993"), ("Login", "$to"), ("Password", "$pwd"),
            ("Timeout", "20000 / 1000"), ("TopCount", "10"), ("MailFolder", "\"Inbox\""), ("UseSSL", "True"), ("DeleteAfter", "False"),
            ("OnlyUnread", "True"), ("SetAsRead", "True"), ("Result", "$mails"));
        Has(main.Block("MoveIMAPMailMessage"), ("ToFolder", "\"Archive\""), ("Mail", "$mail"));
        Has(main.Block("GetPOP3MailMessages"), ("Server", "\"pop.x.com\""), ("Port", "995"), ("Login", "\"bot@x.com\""), ("Password", "$pwd"),
            ("Timeout", "10000 / 1000"), ("TopCount", "3"), ("UseSSL", "True"), ("Result", "$mails"));
        Has(main.Block("SaveMailMessage"), ("PathName", "\"C:\\m.eml\""), ("Mail", "$mail"));
        Has(main.Block("SaveAttachment"), ("PathName", "\"C:\\att\""), ("Filter", "\"*.pdf\""), ("Mail", "$mail"));
        // Eleven activities in all are counted as converted.
        Assert.Equal(11, conversion.Statistics.ConvertedActivitiesDic.Values.Sum());
    }

    [Fact]
    public void UiActivitiesInApplicationScopesBecomeUiBlocksOfTheirProcess()
    {
        var conversion = Conversion.Run("Int_Ui");
        var main = conversion.Main;
        // Selectors inside an application scope are prefixed by the scope's window selector and a
        // newline.
        var app = "<wnd app='app' />" + NL;

        Assert.Empty(conversion.Errors);
        Assert.Empty(conversion.Log);
        // BlockNames lists all items in written order, so ElementExists, which leaves by Yes and
        // No, does not cut the list short.
        Assert.Equal(["Start", "LaunchApp", "MouseClick", "PressKeys", "SetUIText", "PressKeys", "MouseOver", "HighlightElement", "SetUIText",
            "GetUIText", "SelectOption", "SelectOption", "SelectOption", "ElementExists", "WaitElementAppear", "ClickImageControl",
            "MakeScreenshot", "ToDoBlock", "SetWindowState", "SetWindowState", "SetWindowState", "SetWindowState", "CloseApp",
            "LaunchApp", "MouseClick", "CloseApp", "ReturnOrStop"], main.BlockNames);
        Has(Named(main, "Open App"), ("AppPath", "\"C:\\app.exe\""), ("Selector", "<wnd app='app' />"), ("AppWaitStartTime", "1.5"));
        Has(Named(main, "Click OK"), ("Selector", app + "<ok />"), ("Action", "DoubleClick"),
            ("DelayBefore", "100"), ("DelayAfter", "200"), ("WaitTime", "5000"));
        Has(Named(main, "Type"), ("KeysValue", "\"abc[ENTER]\""), ("WaitTime", "30"));
        Has(Named(main, "Secure"), ("UITextValue", "new System.Net.NetworkCredential(string.Empty, pwd).Password;"));
        Has(Named(main, "Hotkey"), ("KeysValue", "\"[+CONTROL][+SHIFT][ENTER][-SHIFT][-CONTROL]\""));
        var hover = main.Block("MouseOver");
        Has(hover, ("DelayBefore", "50"));
        // The hover block has no WaitTime property at all.
        Assert.DoesNotContain("WaitTime", hover.Descendants("Property").Select(p => (string)p.Attribute("Name")));
        Has(main.Block("HighlightElement"), ("HighlightColor", "\"#FF0000\""), ("HighlightTime", "3000"));
        Has(Named(main, "Set Text"), ("UITextValue", "\"Hello\""));
        Has(main.Block("GetUIText"), ("Selector", app + "<name />"), ("Result", "$txt"));
        Assert.Equal(["\"Apple\"", "\"a\"", "\"b\""], main.Blocks("SelectOption").Select(b => Process.Prop(b, "UITextValue")));
        var exists = main.Block("ElementExists");
        Has(exists, ("Result", "$ok"));
        Assert.Same(main.Block("WaitElementAppear"), main.Next(exists, "Yes"));
        Assert.Same(main.Block("WaitElementAppear"), main.Next(exists, "No"));
        Has(main.Block("WaitElementAppear"), ("AppearType", "Appear"));
        Has(main.Block("ClickImageControl"), ("WaitTime", "500 / 1000"), ("Action", "RightClick"));
        Has(main.Block("MakeScreenshot"), ("FileName", "\"C:\\s.png\""), ("DelayBefore", "300 / 1000"));
        // Each window state is written in source order.
        Assert.Equal(["Maximized", "Minimized", "Hide", "Normal"], main.Blocks("SetWindowState").Select(b => Process.Prop(b, "NewState")));
        Has(Named(main, "Attach Calc"), ("Selector", "<wnd app='calc' />"));
        Has(Named(main, "Click 7"), ("Selector", $"<wnd app='calc' />{NL}<7 />"), ("Action", "Click"));
        // Every block of both scopes, the two LaunchApp included, carries the scope's process.
        var processIds = main.Items.Descendants("Property").Where(p => (string)p.Attribute("Name") is "ProcessID" or "Process");
        Assert.Equal(24, processIds.Count());
        Assert.All(processIds, p => Assert.Equal("$ProcessID1", (string)p.Attribute("Value")));
        // One SaveImage activity is counted as unconverted.
        Assert.Equal(1, conversion.Statistics.UnconvertedActivitiesDic["SaveImage"]);
    }

    [Fact]
    public void BrowserScopesLaunchOrConnectTheBrowserThatInnerActivitiesUse()
    {
        var conversion = Conversion.Run("Int_Browser");
        var main = conversion.Main;

        Assert.Empty(conversion.Errors);
        Assert.Empty(conversion.Log);
        Assert.Equal(["Start", "LaunchBrowser", "GoBackInternet", "RunJavaScript", "ConnectBrowser", "GoBackInternet", "RunJavaScript",
            "ReturnOrStop"], main.MainLine());
        // The launched browser takes $ProcessID1, and the activities inside its scope use that
        // same variable.
        Has(main.Block("LaunchBrowser"), ("ProcessID", "$ProcessID1"), ("BrowserType", "Edge"), ("URL", "\"https://x.com\""), ("IsIncognito", "True"));
        Has(Named(main, "Back"), ("ProcessID", "$ProcessID1"));
        Has(Named(main, "Run JS"), ("ProcessID", "$ProcessID1"), ("WaitTime", "5000 / 1000"), ("JavaScriptCode", "\"return \"\"Title: \"\" + document.title;\""),
            ("Result", "$title"));
        // The attach scope's ConnectBrowser also takes $ProcessID1.
        Has(main.Block("ConnectBrowser"), ("ProcessID", "$ProcessID1"), ("BrowserType", "IE"), ("TabName", "\"Shop\""));
        Has(Named(main, "Back 2"), ("ProcessID", "$ProcessID1"));
        Has(Named(main, "Run JS 2"), ("ProcessID", "$ProcessID1"), ("JavaScriptCode", "$title"), ("Result", "$title"));
    }

    [Fact]
    public void OrchestratorActivitiesBecomeOrchBlocksAndAskForGuids()
    {
        var conversion = Conversion.Run("Int_Orchestrator");
        var main = conversion.Main;

        Assert.Empty(conversion.Errors);
        Assert.Equal(["Start", "OrchCreateTask", "OrchCreateTask", "OrchGetLastTask", "OrchSetTaskStatus", "OrchGetTextAsset",
            "OrchGetCredentialsAsset", "OrchIsNeedStop", "OrchAddLogFields", "OrchRemoveLogFields", "ReturnOrStop"], main.BlockNames);
        // Parameters are written as @{ ... }, with one "Key" = value per line and each line ending
        // in NL.
        Has(Named(main, "Add Order"), ("Name", "\"Orders\""), ("Parameters", $"@{{{NL}\"Id\" = $id{NL}\"Note\" = \"fast\"{NL}\"Kind\" = \"rush\"{NL}}}{NL}"), ("Priority", "High"));
        Has(Named(main, "Start Transaction"), ("Name", "$queue"), ("Parameters", $"@{{{NL}\"Id\" = $id{NL}\"Kind\" = \"rush\"{NL}}}{NL}"));
        Has(main.Block("OrchGetLastTask"), ("TaskObject", "$item"));
        Has(main.Block("OrchSetTaskStatus"), ("Status", "Failed (Business)"), ("Comment", "\"Bad data\""));
        Has(main.Block("OrchGetTextAsset"), ("Result", "$url"));
        Has(main.Block("OrchGetCredentialsAsset"), ("Username", "$user"), ("Password", "$pass"));
        var stop = main.Block("OrchIsNeedStop");
        Has(stop, ("Result", "$stop"));
        // Both branches of OrchIsNeedStop lead to the next block.
        Assert.Same(main.Block("OrchAddLogFields"), main.Next(stop, "Yes"));
        Assert.Same(main.Block("OrchAddLogFields"), main.Next(stop, "No"));
        Has(main.Block("OrchAddLogFields"), ("Fields", $"@{{{NL}\"Order\" = $id{NL}\"Step\" = 2{NL}\"Source\" = \"robot\"{NL}}}{NL}"));
        Has(main.Block("OrchRemoveLogFields"), ("Fields", "\"Order\", $id, \"Source\""));
        // Asset warnings end with the asset's name expression in brackets.
        const string asset = "Asset GUID value should be manually changed: use Asset GUID instead of Asset name";
        Assert.Equal([Manual("AddQueueItem_1"), Manual("AddTransactionItem_1"), Manual("GetQueueItem_1"), Manual("SetTransactionStatus_1"),
            Manual("GetRobotAsset_1", asset + " (\"ApiUrl\")!"), Manual("GetRobotCredential_1", asset + " ($queue)!")], conversion.Log);
    }

    [Fact]
    public void NestedScopesNumberProcessIdsPerChainAndInnerActivitiesUseTheNearest()
    {
        var conversion = Conversion.Run("Int_Scopes");
        // Nested scopes number their ids from 1 along each chain, and each inner activity takes
        // the id of its closest scope.
        var expected = new Dictionary<string, string>
        {
            ["Outer"] = "$ProcessID1", ["Inner"] = "$ProcessID2", ["In inner"] = "$ProcessID2", ["Close outer"] = "$ProcessID1",
            ["Scope"] = "$ProcessID1", ["In scope"] = "$ProcessID2", ["Scoped hover"] = "$ProcessID1",
            ["Browser 1"] = "$ProcessID1", ["Browser 2"] = "$ProcessID2", ["App in browser"] = "$ProcessID3", ["Back in 2"] = "$ProcessID2",
            ["Browser in inner"] = "$ProcessID3",
            ["Attach 1"] = "$ProcessID1", ["Attach 2"] = "$ProcessID2", ["JS in attach 2"] = "$ProcessID2", ["Back in attach 1"] = "$ProcessID1",
        };

        Assert.Empty(conversion.Errors);
        Assert.Equal(expected, expected.Keys.ToDictionary(k => k, k => Process.Prop(Named(conversion.Main, k), "ProcessID")));
        Assert.Equal("$ProcessID1", Process.Prop(Named(conversion.Main, "Max outer"), "Process"));  // the window's own application
    }

    [Fact]
    public void ScopesPrefixSelectorsAndFallBackToDefaults()
    {
        var conversion = Conversion.Run("Int_Scopes");
        var main = conversion.Main;

        Assert.Empty(conversion.Errors);
        Has(Named(main, "In inner"), ("Selector", $"<inner />{NL}<a />"), ("WaitTime", "30"));
        Has(Named(main, "Scoped hover"), ("Selector", $"<calc />{NL}<b />"));
        Has(Named(main, "Outer"), ("AppWaitStartTime", "30"));
        Has(Named(main, "Inner"), ("AppWaitStartTime", "2"));
        Has(Named(main, "In scope"), ("AppPath", "$sel"));
        Has(Named(main, "Browser 1"), ("BrowserType", "Chrome"), ("URL", "$sel"));
        Has(Named(main, "Browser 2"), ("BrowserType", "Chrome"));
        // Both attach scopes write an empty TabName and log one warning each.
        Has(Named(main, "Attach 1"), ("TabName", ""));
        Has(Named(main, "Attach 2"), ("TabName", ""));
        const string tab = "TabName value should be manually changed!";
        Assert.Equal([Manual("BrowserScope_1", tab), Manual("BrowserScope_2", tab)], conversion.Log);
    }

    /// <summary>
    /// Each case checks one property of one block in the same project; unknown click types and keys
    /// are written out as text inside the value.
    /// </summary>
    [Theory]
    [InlineData("c1", "Action", "Click")]
    [InlineData("c1", "WaitTime", "30")]
    [InlineData("c2", "Action", "Unknown 'ClickType': CLICK_TRIPLE")]
    [InlineData("i1", "Action", "DoubleClick")]
    [InlineData("i1", "WaitTime", "")]
    [InlineData("i2", "Action", "Unknown 'ClickType': CLICK_TRIPLE")]
    [InlineData("h1", "KeysValue", "\"[ENTER]\"")]
    [InlineData("h2", "KeysValue", "\"[+MENU][Unknown key: a][-MENU]\"")]
    [InlineData("l2", "HighlightColor", "\"#FF8000\"")]
    [InlineData("l3", "HighlightColor", "\"#80FF0000\"")]
    [InlineData("l4", "HighlightColor", "$color")]
    [InlineData("l5", "HighlightColor", "")]
    [InlineData("t1", "KeysValue", "txt + \"[TAB]\"")]
    [InlineData("t2", "KeysValue", "txt + \"[TAB]\"")]
    [InlineData("t3", "UITextValue", "new System.Net.NetworkCredential(string.Empty, color).Password;")]
    [InlineData("v1", "UITextValue", "$txt")]
    [InlineData("v2", "UITextValue", "$txt")]
    [InlineData("v3", "UITextValue", "\"One\"")]
    [InlineData("v4", "UITextValue", "$txt")]
    [InlineData("shot", "FileName", "")]
    public void UiActivityValueFormsConvert(string displayName, string property, string value)
    {
        var conversion = Conversion.Run("Int_UiValues");

        Assert.Empty(conversion.Errors);
        // The only log line is the screenshot's FileName warning, which matches shot's empty
        // FileName.
        Assert.Equal([Manual("TakeScreenshot_1", "FileName value should be manually changed!")], conversion.Log);
        Assert.Equal(value, Process.Prop(Named(conversion.Main, displayName), property));
    }

    [Fact]
    public void MailValuesComeFromArgumentElementsAndSkipNulls()
    {
        var conversion = Conversion.Run("Int_Values");
        var main = conversion.Main;

        Assert.Empty(conversion.Errors);
        // Values that are null in the source are written as empty strings, and other values come
        // from argument elements.
        Has(main.Block("SendMailMessage"), ("Subject", "\"Hi\""), ("Body", "$msg"), ("MailToCC", ""), ("UseSSL", "True"), ("Attachments", ""));
        Has(main.Block("GetIMAPMailMessages"), ("Login", "\"client\""));
        Has(main.Block("GetPOP3MailMessages"), ("Server", "\"pop.x.com\""));
    }

    [Fact]
    public void TransactionStatusAssetAndTrailingShouldStopConvert()
    {
        var conversion = Conversion.Run("Int_Values");
        var main = conversion.Main;

        Assert.Empty(conversion.Errors);
        Has(Named(main, "Get"), ("TaskObject", "$item"));
        Has(Named(main, "Ok"), ("Status", "Success"), ("Comment", "$msg"));
        // Failed gets neither a status nor a comment.
        Has(Named(main, "Failed"), ("Status", ""), ("Comment", ""));
        var stop = main.Block("OrchIsNeedStop");
        // A trailing OrchIsNeedStop sends both branches to the final stop.
        Assert.Same(main.Block("ReturnOrStop"), main.Next(stop, "Yes"));
        Assert.Same(main.Block("ReturnOrStop"), main.Next(stop, "No"));
        // The asset warning shows (null) when the asset has no name.
        Assert.Equal([Manual("GetQueueItem_1"), Manual("SetTransactionStatus_1"), Manual("SetTransactionStatus_2"),
            Manual("GetRobotAsset_1", "Asset GUID value should be manually changed: use Asset GUID instead of Asset name (null)!")], conversion.Log);
    }
}
