/*
 * Converts a terminate-workflow activity into a FullAbort item with an empty exception value and
 * type "System". It reads no attributes from the activity.
 */
using SherpaCore.Models;
using UiPathCnv.Business.UiPath.Models;
namespace UiPathCnv.Business.ConvertRules
{
  internal class TerminateWorkflowRule : Rule<TerminateWorkflowRule>
  {
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
      _checkIsRuleMatched(in xBlock);
      DesignerItem color = DesignerItem.Create(contex.BlocksPalette, "FullAbort");
      color.Content.Properties["ThrowException"].Value = string.Empty;
      color.Content.Properties["TypeException"].Value = "System";
      return new ThrowConvertResult
      {
        HeadItem = color,
        Parent = options.ParentResult
      };
    }
  }
}
