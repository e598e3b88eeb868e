/*
 * Converts a kill-process activity into a StopProcess item. A Process argument is not mapped and
 * only triggers a log message. ProcessName becomes the Process property, and AppliesTo becomes the
 * CurrentSID flag.
 */
using System;
using SherpaCore.Models;
using UiPathCnv.Business.UiPath.Models;
namespace UiPathCnv.Business.ConvertRules
{
  internal class KillProcessRule : Rule<KillProcessRule>
  {
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
      _checkIsRuleMatched(in xBlock);
      DesignerItem val = DesignerItem.Create(contex.BlocksPalette, "StopProcess");
      string value = getAttributeOrInArgumentOrNull("Process", in xBlock, in contex, options.ParentResult).Expression;
      // A Process argument cannot be carried over, so it only adds a log entry and ProcessName is
      // still processed below.
      if (value != null)
      {
        contex.AddMessageToLog(xBlock.IdRef + ": Property ProcessName value should be manually changed!");
      }
      (string processName, bool isExpression) = getAttributeOrInArgumentOrNull("ProcessName", in xBlock, in contex, options.ParentResult);
      if (processName != null)
      {
        // Literal names are wrapped in quotes; expressions pass through as they are.
        val.Content.Properties["Process"].Value = (isExpression ? processName : ("\"" + processName + "\""));
      }
      string attribute = xBlock.GetAttribute("AppliesTo");
      if (attribute != null)
      {
        // Compared ignoring case: "OnlyCurrentSession" gives "True", any other value gives
        // "False", and an absent attribute leaves CurrentSID unset.
        val.Content.Properties["CurrentSID"].Value = (attribute.Equals("OnlyCurrentSession", StringComparison.OrdinalIgnoreCase) ? "True" : "False");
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
