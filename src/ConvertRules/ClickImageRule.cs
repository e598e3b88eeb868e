/*
 * Converts an image-click activity into a ClickImageControl item. It maps the delay, mouse button
 * and click type, then takes the selector and process ID from the shared base helper. Unlike
 * ClickRule, it does not call _setCommonProperties.
 */
using System;
using SherpaCore.Models;
using UiPathCnv.Business.UiPath.Models;
namespace UiPathCnv.Business.ConvertRules
{
  internal class ClickImageRule : BaseUiActivityRule<ClickImageRule>
  {
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
      _checkIsRuleMatched(in xBlock);
      DesignerItem val = DesignerItem.Create(contex.BlocksPalette, "ClickImageControl");
      (string delayBefore, _) = getAttributeOrInArgumentOrNull("DelayBefore", in xBlock, in contex, options.ParentResult);
      // DelayBefore goes into WaitTime as an expression divided by 1000. Example: "500" becomes
      // "500 / 1000".
      if (delayBefore != null)
      {
        val.Content.Properties["WaitTime"].Value = delayBefore + " / 1000";
      }
      (string mouseButton, string clickType) = (xBlock.GetAttribute("MouseButton"), xBlock.GetAttribute("ClickType"));
      // A right mouse button overrides any ClickType, so it maps to RightClick whatever ClickType
      // says.
      if (mouseButton != null && mouseButton.Equals("BTN_RIGHT"))
      {
        clickType = "RightClick";
      }
      if (clickType != null)
      {
        // An unrecognised value is written as readable marker text rather than throwing.
        val.Content.Properties["Action"].Value = (clickType switch
        {
          "CLICK_SINGLE" => "Click", 
          "CLICK_DOUBLE" => "DoubleClick", 
          "RightClick" => "RightClick", 
          _ => "Unknown 'ClickType': " + clickType, 
        });
      }
      (string selector, string processId) tuple = _getSelectorAndProcessID(in xBlock, options.ParentResult);
      string item = tuple.selector;
      string item2 = tuple.processId;
      val.Content.Properties["Selector"].Value = item;
      // ProcessID is set only when an enclosing open-application result supplied one.
      if (item2 != null)
      {
        val.Content.Properties["ProcessID"].Value = item2;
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
