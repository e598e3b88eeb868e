/*
 * Converts an OpenApplication activity into a sequence result whose first child is a LaunchApp
 * item, followed by the converted body sequence when there is one. The static helpers walk up from
 * a given result through SearchParent to the enclosing OpenApplicationConvertResult and return its
 * LaunchApp head item. One helper matches that result by its ApplicationWindow variable, and the
 * others take the nearest one.
 */
using UiPathCnv.Business.UiPath.Models;
using SherpaCore;
using SherpaCore.Models;
using Helpers;
using System;

namespace UiPathCnv.Business.ConvertRules;

internal class OpenApplicationRule : Rule<OpenApplicationRule>
{
    /// <summary>
    /// Finds the nearest ancestor result whose Window equals the given variable name and returns
    /// its LaunchApp item, or null when none matches.
    /// </summary>
    public static DesignerItem? GetOpenLaunchAppByWindowOrNull(in RuleConvertResult parentResult, string window)
    {
        var prevOpenApp = parentResult.SearchParent(r=> r is OpenApplicationConvertResult openApp && openApp.Window == window) as OpenApplicationConvertResult;
        if (prevOpenApp == null)
            return null;

        // The first child result holds the LaunchApp item because _convert adds it before the
        // body.
        var openApplication = prevOpenApp.Results.First().HeadItem;
        Should.True(()=>openApplication.Content.InternalName == nameof(LaunchApp));
        return openApplication;
    }

    public static OpenApplicationConvertResult? GetNearestOpenApplicationResultOrNull(in RuleConvertResult parentResult)
    {
        var prevOpenApp = parentResult.SearchParent(r=> r is OpenApplicationConvertResult) as OpenApplicationConvertResult;
        if (prevOpenApp == null)
            return null;
        return prevOpenApp;
    }

    public static DesignerItem? GetNearestLaunchAppOrNull(in RuleConvertResult parentResult)
    {
        var prevOpenApp = GetNearestOpenApplicationResultOrNull(parentResult);
        if (prevOpenApp == null)
            return null;

        var openApplication = prevOpenApp.Results.First().HeadItem;
        Should.True(()=>openApplication.Content.InternalName == nameof(LaunchApp));
        return openApplication;
    }

    /// <summary>
    /// Non-null variant: asserts through Should.True that an enclosing OpenApplication exists.
    /// </summary>
    public static DesignerItem GetNearestLaunchApp(in RuleConvertResult parentResult)
    {
        var openApplication = GetNearestLaunchAppOrNull(parentResult);
        Should.True(()=>openApplication != null);
        return openApplication;
    }

    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex,
        in OptionalContext options)
    {
        _checkIsRuleMatched(xBlock);

        // The process number continues from the nearest enclosing LaunchApp or LaunchBrowser, e.g.
        // "$ProcessID2" gives "$ProcessID3", and a top-level launch gets "$ProcessID1". Only
        // ancestors are searched, so siblings at one level get the same number.
        var num = 0;
        if(options.ParentResult != null)
        {
            var prevLaunchApp = (options.ParentResult.SearchParent(r => r is OpenApplicationConvertResult or OpenBrowserConvertResult) as SequenceConvertResult)?.Results.First().HeadItem;
            if(prevLaunchApp != null)
            {
                var prevProcessId = prevLaunchApp.Content.Properties["ProcessID"].Value;
                var numMatch = endNumRegex.Match(prevProcessId);
                Should.True(()=>numMatch.Success);
                var prevNum = int.Parse(numMatch.Groups["num"].Value);
                num = prevNum;
            }
        }

        var launchApp = DesignerItem.Create(contex.BlocksPalette, nameof(LaunchApp));
        launchApp.Content.Properties["ProcessID"].Value = $"$ProcessID{num + 1}";

        // A literal file name such as notepad.exe is wrapped in double quotes, while an expression
        // is kept as written. A missing FileName leaves AppPath unset.
        var (window, isExpression) = RuleBase.getAttributeOrInArgumentOrNull(
            "FileName", xBlock, contex, options.ParentResult);
        if (window != null)
            launchApp.Content.Properties["AppPath"].Value = isExpression ? window : $"\"{window}\"";

        var xSelector = xBlock.GetAttribute("Selector", false);
        launchApp.Content.Properties["Selector"].Value = RuleBase.convertSelector(xSelector);

        // TimeoutMS is in milliseconds and is converted to seconds with a dot separator, e.g.
        // "30000" gives "30" and "1500" gives "1.5". When it is missing or empty,
        // defaultUipTimeout is used.
        var timeoutMS = xBlock.GetAttribute("TimeoutMS", false);
        if (timeoutMS.IsNullOrEmpty())
            launchApp.Content.Properties["AppWaitStartTime"].Value = defaultUipTimeout;
        else
        {
            var intMs = Int32.Parse(timeoutMS);
            launchApp.Content.Properties["AppWaitStartTime"].Value = (intMs / 1000.0).ToString(Helper.DotNumberFormatInfo);
        }

        // Window keeps the ApplicationWindow out-argument, so GetOpenLaunchAppByWindowOrNull can
        // later find this launch by that variable name.
        var openApplicationResult = new OpenApplicationConvertResult
        {
            UiPathSelector = xSelector,
            Window = xBlock.GetOutArgumentOrNull("ApplicationWindow", contex.LangReference).Item1,
            IdRef = xBlock.IdRef,
            Parent = options.ParentResult
        };
        // The LaunchApp result must be added first, because the helpers and the ProcessID
        // numbering of nested launches read Results.First().
        openApplicationResult.AddResult(new RuleConvertResult { HeadItem = launchApp, Parent = options.ParentResult });
        var body = xBlock.FindInChildren("OpenApplication.Body");
        var activiryAction = body.FindInChildren("ActivityAction");
        // The body sequence is optional. When it is present, it is converted with this result as
        // parent, so activities inside it can reach this LaunchApp through the helpers.
        var sequence = activiryAction.FindInChildren("Sequence");
        if (sequence != null)
        {
            var childRule = RuleBase.FindRule(sequence);
            var childRes =
                childRule.Convert(sequence, contex, options with { ParentResult = openApplicationResult, ParentRule = this});
            openApplicationResult.AddResult(childRes);
        }

        var result = openApplicationResult as RuleConvertResult;

        _setDisplayName(result, xBlock);
        return openApplicationResult;
    }
}
