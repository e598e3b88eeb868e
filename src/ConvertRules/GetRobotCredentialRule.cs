/*
 * Converts a robot-credential read into an OrchGetCredentialsAsset item. Like GetRobotAssetRule,
 * it logs the asset name for manual replacement by a GUID instead of mapping it. The Username and
 * Password outputs are each read from an attribute or out-argument and converted as expressions.
 */
using SherpaCore.Models;
using UiPathCnv.Business.UiPath.Models;
namespace UiPathCnv.Business.ConvertRules
{
  internal class GetRobotCredentialRule : Rule<GetRobotCredentialRule>
  {
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
      _checkIsRuleMatched(in xBlock);
      DesignerItem val = DesignerItem.Create(contex.BlocksPalette, "OrchGetCredentialsAsset");
      (string assetName, bool isExpression) = getAttributeOrInArgumentOrNull("AssetName", in xBlock, in contex, options.ParentResult);
      // Literal names are quoted so the log shows them as string constants; expressions are shown
      // as written.
      if ((object)assetName != null && !isExpression)
      {
        assetName = "\"" + assetName + "\"";
      }
      contex.AddMessageToLog($"{xBlock.IdRef}: Property Asset GUID value should be manually changed: use Asset GUID instead of Asset name ({assetName ?? "null"})!");
      // Username and Password follow the same steps: read from an attribute or out-argument, then
      // convert.
      string result = xBlock.GetAttributeOrOutArgumentOrNull("Username", contex.LangReference).argumentValue;
      result = convertExpression(in result, in contex, options.ParentResult);
      val.Content.Properties["Username"].Value = result;
      string result2 = xBlock.GetAttributeOrOutArgumentOrNull("Password", contex.LangReference).argumentValue;
      result2 = convertExpression(in result2, in contex, options.ParentResult);
      val.Content.Properties["Password"].Value = result2;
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
