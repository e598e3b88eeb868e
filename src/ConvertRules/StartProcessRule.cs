/*
 * Converts a start-process activity into a StartProcess item. FileName, WorkingDirectory and
 * Arguments map to FilePath, WorkingDirectory and ArgumentList, each quoted when literal and kept
 * as written when an expression. Arguments are dropped when they only repeat the program's own
 * directory.
 */
using Helpers;
using SherpaCore.Models;
using UiPathCnv.Business.UiPath.Models;
using System.IO;
namespace UiPathCnv.Business.ConvertRules
{
  internal class StartProcessRule : Rule<StartProcessRule>
  {
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
      _checkIsRuleMatched(in xBlock);
      DesignerItem val = DesignerItem.Create(contex.BlocksPalette, "StartProcess");
      (string filePath, bool isExpression) = getAttributeOrInArgumentOrNull("FileName", in xBlock, in contex, options.ParentResult);
      if (filePath != null)
      {
        val.Content.Properties["FilePath"].Value = (isExpression ? filePath : ("\"" + filePath + "\""));
      }
      (string value3, bool isExpression2) = getAttributeOrInArgumentOrNull("WorkingDirectory", in xBlock, in contex, options.ParentResult);
      if (value3 != null)
      {
        val.Content.Properties["WorkingDirectory"].Value = (isExpression2 ? value3 : ("\"" + value3 + "\""));
      }
      (string argumentList, bool isExpression3) = getAttributeOrInArgumentOrNull("Arguments", in xBlock, in contex, options.ParentResult);
      if (argumentList != null)
      {
        // Compared only when both the file name and the arguments are literals. Example: FileName
        // "C:\Tools\app.exe" with Arguments "C:\Tools" normalizes both sides to the same
        // directory, so no ArgumentList is written.
        if (!(isExpression || isExpression3) && FileHelper.NormalizePath(in argumentList) == FileHelper.NormalizePath(Path.GetDirectoryName(filePath)))
        {
          argumentList = null;
        }
        if (argumentList != null)
        {
          val.Content.Properties["ArgumentList"].Value = (isExpression3 ? argumentList : ("\"" + argumentList + "\""));
        }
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
