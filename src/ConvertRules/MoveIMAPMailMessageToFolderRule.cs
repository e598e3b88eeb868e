/*
 * Converts a UiPath Move IMAP Mail Message To Folder block into a "MoveIMAPMailMessage" item. It
 * sets the destination folder and the message to move, then returns the item under
 * options.ParentResult with its display name set from the block.
 */
#nullable enable

using SherpaCore.Models;
using UiPathCnv.Business.UiPath.Models;
using static UiPathCnv.Business.ConvertRules.RuleBase;

namespace UiPathCnv.Business.ConvertRules {
    internal class MoveIMAPMailMessageToFolderRule : Rule<MoveIMAPMailMessageToFolderRule> {
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options) {
            _checkIsRuleMatched(xBlock);

            var element = DesignerItem.Create(contex.BlocksPalette, "MoveIMAPMailMessage");

            // A literal folder name is quoted and an expression is kept. A null result leaves
            // ToFolder unset.
            var (toFolder, isToFolderExpression) = getAttributeOrInArgumentOrNull("MailFolder", xBlock, contex, options.ParentResult);
            if(toFolder != null) {
                element.Content.Properties["ToFolder"].Value = isToFolderExpression ? toFolder : $"\"{toFolder}\"";
            }

            // The message is read only as an in-argument, and Mail is assigned without a null
            // check, unlike the folder.
            var argumentValue = xBlock.GetInArgument("MoveIMAPMailMessageToFolder.MailMessage", contex.LangValue).Item1;
            element.Content.Properties["Mail"].Value = convertExpression(argumentValue, contex, options.ParentResult);

            var otherResult = new RuleConvertResult {
                HeadItem = element,
                Parent = options.ParentResult
            };

            _setDisplayName(otherResult, xBlock);

            return otherResult;
        }
    }
}
