/*
 * Converts a rethrow into a FullAbort item that re-raises the exception caught by the nearest
 * enclosing catch block. It takes the exception variable and type from that catch result.
 */
using SherpaCore.Models;
using UiPathCnv.Business.UiPath.Models;
namespace UiPathCnv.Business.ConvertRules
{
  internal class RethrowRule : Rule<RethrowRule>
  {
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
      _checkIsRuleMatched(in xBlock);
      // A rethrow needs a parent result, because the catch is found by walking up from it.
      Helpers.Should.False(options.ParentResult == null);
      // Searches the ancestors for the nearest CatchConvertResult.
      TryCatchRule.CatchConvertResult catchConvertResult = (TryCatchRule.CatchConvertResult)options.ParentResult.SearchParent((RuleConvertResult x) => (object)x is TryCatchRule.CatchConvertResult);
      DesignerItem color = DesignerItem.Create(contex.BlocksPalette, "FullAbort");
      color.Content.Properties["ThrowException"].Value = catchConvertResult.SherpaExceptionVar;
      color.Content.Properties["TypeException"].Value = catchConvertResult.ExceptionType.ToString();
      // Returns a ThrowConvertResult, and unlike most rules sets no display name.
      return new ThrowConvertResult
      {
        HeadItem = color,
        Parent = options.ParentResult
      };
    }
  }
}
