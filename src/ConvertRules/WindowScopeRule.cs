/*
 * Converts a UiPath WindowScope into an open-application result. Its first step is a LaunchApp
 * item, followed by the converted body sequence when there is one. The raw UiPath selector is kept
 * on the result, while the LaunchApp item gets the converted form.
 */
using Helpers;

using SherpaCore.Models;

using UiPathCnv.Business.Sherpa;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules;
/// <summary>
/// <see cref="ExecutionOrder110.WindowScope"/>
/// </summary>
internal class WindowScopeRule : Rule<WindowScopeRule>
{

  protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
  {
    _checkIsRuleMatched(xBlock);

    var launchApp = DesignerItem.Create(contex.BlocksPalette, "LaunchApp");

    string selector = xBlock.GetAttribute("Selector")!;
    // The selector is converted once and stored on the LaunchApp item's Selector property.
    launchApp.Content.Properties["Selector"].Value = RuleBase.convertSelector(selector);

    var result = new OpenApplicationConvertResult()
    {
      UiPathSelector = selector,
      IdRef = xBlock.IdRef,
      Parent = options.ParentResult
    };

    result.AddResult(new RuleConvertResult() { HeadItem = launchApp, Parent = options.ParentResult });

    var activityAction = xBlock.FindInChildren("WindowScope.Body").FindInChildren("ActivityAction");

    // Only a Sequence directly under the body's ActivityAction is converted. Without one, the
    // result holds just the launch step.
    var seq = activityAction.FindInChildren("Sequence");
    if (seq is not null)
    {
      var rule = RuleBase.FindRule(seq);
      result.AddResult(rule.Convert(seq,
                                    contex,
                                    options with
                                    {
                                      ParentResult = result,
                                      ParentRule = this
                                    }));
    }

    _setDisplayName(result, xBlock);

    return result;
  }
}
