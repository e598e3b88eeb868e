/*
 * Converts a robot-asset read into an OrchGetTextAsset item. The asset name is not mapped onto the
 * item; it only appears in a log message asking for the asset GUID to be set by hand. The output
 * variable is converted and stored in Result.
 */
using SherpaCore.Models;
using UiPathCnv.Business.UiPath.Models;
namespace UiPathCnv.Business.ConvertRules
{
  internal class GetRobotAssetRule : Rule<GetRobotAssetRule>
  {
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
      _checkIsRuleMatched(in xBlock);
      DesignerItem val = DesignerItem.Create(contex.BlocksPalette, "OrchGetTextAsset");
      (string assetName, bool isExpression) = getAttributeOrInArgumentOrNull("AssetName", in xBlock, in contex, options.ParentResult);
      // A literal name is quoted for the log, so "Key" appears as "\"Key\"" while an expression
      // appears unchanged.
      if ((object)assetName != null && !isExpression)
      {
        assetName = "\"" + assetName + "\"";
      }
      contex.AddMessageToLog($"{xBlock.IdRef}: Property Asset GUID value should be manually changed: use Asset GUID instead of Asset name ({assetName ?? "null"})!");
      // The output comes from the GetRobotAsset.Value out-argument and passes through
      // convertExpression before it is stored.
      string result = xBlock.GetOutArgument("GetRobotAsset.Value", contex.LangReference).argumentValue;
      result = convertExpression(in result, in contex, options.ParentResult);
      val.Content.Properties["Result"].Value = result;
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
