/*
 * Converts an OpenBrowser activity into a sequence result whose first child is a LaunchBrowser
 * item and whose optional second child is the converted body sequence. The static helpers search
 * upward from a result for the nearest OpenBrowserConvertResult and return its LaunchBrowser item,
 * checking its kind with Should.True. This lets rules nested in the body reach the browser
 * launched here, while ProcessID numbering continues from any enclosing browser or application
 * launch.
 */
using UiPathCnv.Business.UiPath.Models;
using SherpaCore;
using SherpaCore.Models;
using Helpers;

namespace UiPathCnv.Business.ConvertRules;

internal class OpenBrowserRule : Rule<OpenBrowserRule>
{
    public static OpenBrowserConvertResult? GetNearestOpenBrowserResultOrNull(in RuleConvertResult parentResult)
    {
        var prevOpenBrowser = parentResult.SearchParent(r=> r is OpenBrowserConvertResult) as OpenBrowserConvertResult;
        return prevOpenBrowser;
    }

    public static DesignerItem? GetNearestLaunchBrowserOrNull(in RuleConvertResult parentResult)
    {
        var prevOpenBrowser = GetNearestOpenBrowserResultOrNull(parentResult);
        if (prevOpenBrowser == null)
            return null;

        // The LaunchBrowser item is the first child because _convert adds it before the body.
        var openBroser = prevOpenBrowser.Results.First().HeadItem;
        Should.True(()=>openBroser.Content.InternalName == nameof(LaunchBrowser));
        return openBroser;
    }

    /// <summary>
    /// Non-null variant that asserts an enclosing OpenBrowser exists.
    /// </summary>
    public static DesignerItem GetNearestLaunchBrowser(in RuleConvertResult parentResult)
    {
        var openApplication = GetNearestLaunchBrowserOrNull(parentResult);
        Should.True(()=>openApplication != null);
        return openApplication;
    }

    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex,
        in OptionalContext options)
    {
        _checkIsRuleMatched(xBlock);

        // Numbering follows the nearest enclosing OpenBrowser or OpenApplication result, as both
        // use the "$ProcessID" prefix.
        var num = 0;
        if(options.ParentResult != null)
        {
            var prevLaunchBrowser = (options.ParentResult.SearchParent(r => r is OpenBrowserConvertResult or OpenApplicationConvertResult) as SequenceConvertResult)?.Results.First().HeadItem;
            if(prevLaunchBrowser != null)
            {
                var prevProcessId = prevLaunchBrowser.Content.Properties["ProcessID"].Value;
                var numMatch = endNumRegex.Match(prevProcessId);
                Should.True(()=>numMatch.Success);
                var prevNum = int.Parse(numMatch.Groups["num"].Value);
                num = prevNum;
            }
        }

        var launchBrowser = DesignerItem.Create(contex.BlocksPalette, nameof(LaunchBrowser));
        launchBrowser.Content.Properties["ProcessID"].Value = $"$ProcessID{num + 1}";

        var browserType = xBlock.GetAttribute("BrowserType", false);
        // Only IE, Chrome and Edge are kept; a missing value or any other value, such as
        // "Firefox", falls back to "Chrome".
        var allowedBrowserTypes = new List<string> { "IE", "Chrome", "Edge" };
        if (browserType != null && allowedBrowserTypes.Contains(browserType))
        {
            launchBrowser.Content.Properties["BrowserType"].Value = browserType;
        }
        else
        {
            launchBrowser.Content.Properties["BrowserType"].Value = "Chrome";
        }

        var (url, isExpression) = RuleBase.getAttributeOrInArgumentOrNull(
            "Url", xBlock, contex, options.ParentResult);
        // A literal URL is wrapped in double quotes, while an expression is kept as written; a
        // missing Url leaves the URL property unset.
        if (url != null)
            launchBrowser.Content.Properties["URL"].Value = isExpression ? url : $"\"{url}\"";

        // Private is copied to IsIncognito as returned, without quoting, and IsIncognito is left
        // unset when Private is absent.
        var privateBrowser = RuleBase.getAttributeOrInArgumentOrNull(
            "Private", xBlock, contex, options.ParentResult).Item1;
        if (privateBrowser != null)
            launchBrowser.Content.Properties["IsIncognito"].Value = privateBrowser;

        var openBrowserResult = new OpenBrowserConvertResult
        {
            IdRef = xBlock.IdRef,
            Parent = options.ParentResult
        };
        // Added before the body so that Results.First(), in the helpers and in the ProcessID
        // numbering, finds this LaunchBrowser item.
        openBrowserResult.AddResult(new RuleConvertResult { HeadItem = launchBrowser, Parent = options.ParentResult});
        var body = xBlock.FindInChildren("OpenBrowser.Body");
        var activityAction = body.FindInChildren("ActivityAction");
        // Without a body sequence the result holds only the launch item; otherwise the body is
        // converted with this result as its parent.
        var sequence = activityAction.FindInChildren("Sequence");
        if (sequence != null)
        {
            var childRule = RuleBase.FindRule(sequence);
            var childRes =
                childRule.Convert(sequence, contex, options with { ParentResult = openBrowserResult, ParentRule = this });
            openBrowserResult.AddResult(childRes);
        }

        var result = openBrowserResult as RuleConvertResult;

        _setDisplayName(result, xBlock);
        return openBrowserResult;
    }
}
