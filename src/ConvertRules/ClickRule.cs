/*
 * Converts a click activity into a MouseClick item: selector and process ID first, then the click
 * action, then the shared delay and wait-time properties.
 */
using SherpaCore.Models;
using UiPathCnv.Business.UiPath.Models;
namespace UiPathCnv.Business.ConvertRules
{
  internal class ClickRule : BaseUiActivityRule<ClickRule>
  {
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
      _checkIsRuleMatched(in xBlock);
      DesignerItem val = DesignerItem.Create(contex.BlocksPalette, "MouseClick");
      (string selector, string processId) tuple = _getSelectorAndProcessID(in xBlock, options.ParentResult);
      string item = tuple.selector;
      string item2 = tuple.processId;
      val.Content.Properties["Selector"].Value = item;
      if (item2 != null)
      {
        val.Content.Properties["ProcessID"].Value = item2;
      }
      string text = xBlock.GetAttribute("ClickType");
      if (text != null)
      {
        // Only single and double clicks are mapped; any other ClickType becomes "Unknown
        // 'ClickType': value". An absent ClickType leaves Action untouched.
        val.Content.Properties["Action"].Value = (text switch
        {
          "CLICK_SINGLE" => "Click", 
          "CLICK_DOUBLE" => "DoubleClick", 
          _ => "Unknown 'ClickType': " + text, 
        });
      }
      // Runs after the rule's own properties and fills DelayBefore, DelayAfter and WaitTime when
      // the activity gives them.
      _setCommonProperties(in val, in xBlock, in contex, options.ParentResult);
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
