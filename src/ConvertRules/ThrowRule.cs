/*
 * Converts a throw activity into a FullAbort item. It takes the exception text from the Exception
 * attribute, or from the in-argument, HTML-decodes it, and pulls the message out of a "new
 * Type(message)" pattern. TypeException is always "System".
 */
using Helpers;
using SherpaCore.Models;
using System.Text.RegularExpressions;
using System.Web;
using UiPathCnv.Business.UiPath.Models;
namespace UiPathCnv.Business.ConvertRules
{
  internal class ThrowRule : Rule<ThrowRule>
  {
    /// <summary>
    /// Matches "new", a type name, then a message inside the outer parentheses, ignoring case. Both
    /// groups are greedy, so the message runs to the last ")".
    /// </summary>
    private static readonly Regex exceptionRegex = new Regex("new\\s+(?<type>.+)\\s*\\(\\s*(?<message>.+)\\s*\\)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
      _checkIsRuleMatched(in xBlock);
      DesignerItem val = DesignerItem.Create(contex.BlocksPalette, "FullAbort");
      string exceptionForParse = xBlock.GetAttribute("Exception");
      // The attribute form is unwrapped from its square brackets; without the attribute, the value
      // comes from the in-argument.
      exceptionForParse = (exceptionForParse == null) ? xBlock.GetInArgument(contex.LangValue).argumentValue : exceptionForParse.UnwrapSqureBrakets().UnwrapedString;
      // Decoding turns entities such as &quot; back into quotes before the regex runs.
      exceptionForParse = HttpUtility.HtmlDecode(exceptionForParse);
      // Example: new Exception("Bad input") gives type Exception and message "Bad input" with its
      // quotes, which becomes ThrowException.
      Match match = exceptionRegex.Match(exceptionForParse);
      string text = null;
      string text2 = null;
      if (match.Success)
      {
        text = match.Groups["type"].Value;
        text2 = match.Groups["message"].Value;
        val.Content.Properties["ThrowException"].Value = text2;
      }
      else
      {
        // Text that does not match the pattern, such as a variable name, falls back to
        // "$ErrorMessage".
        val.Content.Properties["ThrowException"].Value = "$ErrorMessage";
      }
      val.Content.Properties["TypeException"].Value = "System";
      return new ThrowConvertResult
      {
        HeadItem = val,
        Parent = options.ParentResult
      };
    }
  }
}
