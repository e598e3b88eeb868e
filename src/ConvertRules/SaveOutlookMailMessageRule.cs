/*
 * Converts a UiPath Save Outlook Mail Message block into a "SaveMailFromOutlookMessage" item. It
 * sets LocalPath from Folder and EmailItem from the MailMessage in-argument, then returns the item
 * under options.ParentResult.
 */
#nullable enable

using SherpaCore.Models;
using UiPathCnv.Business.UiPath.Models;
using static UiPathCnv.Business.ConvertRules.RuleBase;

namespace UiPathCnv.Business.ConvertRules {
    internal class SaveOutlookMailMessageRule : Rule<SaveOutlookMailMessageRule> {
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options) {
            _checkIsRuleMatched(xBlock);

            var element = DesignerItem.Create(contex.BlocksPalette, "SaveMailFromOutlookMessage");

            // Folder follows the usual rule: null skips, an expression is kept and a literal is
            // quoted.
            var (localPath, isLocalPathExpression) = getAttributeOrInArgumentOrNull("Folder", xBlock, contex, options.ParentResult);
            if(localPath != null) {
                element.Content.Properties["LocalPath"].Value = isLocalPathExpression ? localPath : $"\"{localPath}\"";
            }

            // The message comes only from the in-argument and is converted against the parent
            // result, and EmailItem is assigned in every case.
            var argumentValue = xBlock.GetInArgument("SaveOutlookMailMessage.MailMessage", contex.LangValue).Item1;
            element.Content.Properties["EmailItem"].Value = convertExpression(argumentValue, contex, options.ParentResult);

            var otherResult = new RuleConvertResult {
                HeadItem = element,
                Parent = options.ParentResult
            };

            _setDisplayName(otherResult, xBlock);

            return otherResult;
        }
    }
}
