/*
 * Converts a UiPath Save Mail Message block into a "SaveMailMessage" item. It maps FilePath to
 * PathName and MailMessage to Mail, then returns the item under options.ParentResult.
 */
#nullable enable

using SherpaCore.Models;
using UiPathCnv.Business.UiPath.Models;
using static UiPathCnv.Business.ConvertRules.RuleBase;

namespace UiPathCnv.Business.ConvertRules {
    internal class SaveMailRule : Rule<SaveMailRule> {
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options) {
            _checkIsRuleMatched(xBlock);

            var element = DesignerItem.Create(contex.BlocksPalette, "SaveMailMessage");

            // A null value leaves PathName unset, an expression is copied, and a literal path is
            // wrapped in double quotes.
            var (pathName, isPathNameExpression) = getAttributeOrInArgumentOrNull("FilePath", xBlock, contex, options.ParentResult);
            if(pathName != null) {
                element.Content.Properties["PathName"].Value = isPathNameExpression ? pathName : $"\"{pathName}\"";
            }

            var (mail, isMailExpression) = getAttributeOrInArgumentOrNull("MailMessage", xBlock, contex, options.ParentResult);
            if(mail != null) {
                element.Content.Properties["Mail"].Value = isMailExpression ? mail : $"\"{mail}\"";
            }

            // The display name is set only after the result exists, because _setDisplayName takes
            // the whole result together with the source block.
            var otherResult = new RuleConvertResult {
                HeadItem = element,
                Parent = options.ParentResult
            };

            _setDisplayName(otherResult, xBlock);

            return otherResult;
        }
    }
}
