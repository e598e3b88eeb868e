/*
 * Converts a close-window activity into a CloseApp item. The process ID comes from the launch item
 * matching UseWindow, or else from the nearest launch item above the step.
 */
using SherpaCore.Models;
using UiPathCnv.Business.UiPath.Models;
namespace UiPathCnv.Business.ConvertRules
{
  internal class CloseWindowRule : BaseUiActivityRule<CloseWindowRule>
  {
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
      _checkIsRuleMatched(in xBlock);
      DesignerItem val = DesignerItem.Create(contex.BlocksPalette, "CloseApp");
      string item = _getProcessIdOrNull(in xBlock, in contex, options.ParentResult);
      // With no launch item found, ProcessID keeps whatever DesignerItem.Create set.
      if (item != null)
      {
        val.Content.Properties["ProcessID"].Value = item;
      }
      RuleConvertResult ruleConvertResult = new RuleConvertResult
      {
        HeadItem = val,
        Parent = options.ParentResult
      };
      _setDisplayName(in ruleConvertResult, in xBlock);
      return ruleConvertResult;
    }
  }
}
