/*
 * Converts a set-transaction-status activity into an OrchSetTaskStatus item. It maps the status
 * and error type, quotes literal details into Comment, and always logs that the queue GUID must be
 * set by hand.
 */
using System;
using SherpaCore.Models;
using UiPathCnv.Business.UiPath.Models;
namespace UiPathCnv.Business.ConvertRules
{
  internal class SetTransactionStatusRule : Rule<SetTransactionStatusRule>
  {
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
      _checkIsRuleMatched(in xBlock);
      DesignerItem val = DesignerItem.Create(contex.BlocksPalette, "OrchSetTaskStatus");
      string status = xBlock.GetAttribute("ErrorType");
      string text = xBlock.GetAttribute("Status");
      if (text != null)
      {
        // Successful (ignoring case) becomes "Success". Failed with ErrorType "Business" becomes
        // "Failed (Business)". Failed without ErrorType, or any other status, leaves Status unset.
        if (text.Equals("Successful", StringComparison.OrdinalIgnoreCase))
        {
          val.Content.Properties["Status"].Value = "Success";
        }
        else if (text.Equals("Failed", StringComparison.OrdinalIgnoreCase) && status != null)
        {
          val.Content.Properties["Status"].Value = "Failed (" + status + ")";
        }
      }
      (string comment, bool isExpression) = getAttributeOrInArgumentOrNull("Details", in xBlock, in contex, options.ParentResult);
      if (comment != null)
      {
        // Literal details are quoted and expressions are kept as written.
        val.Content.Properties["Comment"].Value = ((!isExpression) ? (comment = "\"" + comment + "\"") : comment);
      }
      // Logged for every activity, whatever values were found.
      contex.AddMessageToLog($"{xBlock.IdRef}: Property Queue GUID value should be manually changed!");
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
