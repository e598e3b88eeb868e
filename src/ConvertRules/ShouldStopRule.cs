/*
 * Converts a should-stop check into an OrchIsNeedStop item. The converted ShouldStop.Result
 * out-argument goes into Result, and the item is wrapped in a ShouldStopResult rather than a plain
 * RuleConvertResult.
 */
using SherpaCore.Models;
using UiPathCnv.Business.UiPath.Models;
namespace UiPathCnv.Business.ConvertRules
{
  internal class ShouldStopRule : Rule<ShouldStopRule>
  {
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
      _checkIsRuleMatched(in xBlock);
      DesignerItem val = DesignerItem.Create(contex.BlocksPalette, "OrchIsNeedStop");
      string result = xBlock.GetOutArgument("ShouldStop.Result", contex.LangReference).argumentValue;
      result = convertExpression(in result, in contex, options.ParentResult);
      val.Content.Properties["Result"].Value = result;
      RuleConvertResult ruleConvertResult = new ShouldStopResult
      {
        HeadItem = val,
        Parent = options.ParentResult
      };
      _setDisplayName(in ruleConvertResult, in xBlock);
      return ruleConvertResult;
    }
  }
}
