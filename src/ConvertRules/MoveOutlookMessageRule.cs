/*
 * Converts a UiPath Outlook move-message block into a "MoveOutlookMessage" item. Account,
 * MailFolder and MailMessage are each read from an attribute or in-argument and copied to
 * EmailAddress, TargetFolderName and EmailMessage. The item is then returned under
 * options.ParentResult.
 */
#nullable enable

using SherpaCore.Models;
using UiPathCnv.Business.UiPath.Models;
using static UiPathCnv.Business.ConvertRules.RuleBase;

namespace UiPathCnv.Business.ConvertRules {
    internal class MoveOutlookMessageRule : Rule<MoveOutlookMessageRule> {
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options) {
            _checkIsRuleMatched(xBlock);

            var element = DesignerItem.Create(contex.BlocksPalette, "MoveOutlookMessage");

            // Every field here follows one pattern. A null value leaves the property unset, an
            // expression is copied as is, and a literal is wrapped in double quotes, so Archive
            // becomes "Archive".
            var (emailAddress, isEmailAddressExpression) = getAttributeOrInArgumentOrNull("Account", xBlock, contex, options.ParentResult);
            if(emailAddress != null) {
                element.Content.Properties["EmailAddress"].Value = isEmailAddressExpression ? emailAddress : $"\"{emailAddress}\"";
            }

            var (targetFolder, isTargetFolderExpression) = getAttributeOrInArgumentOrNull("MailFolder", xBlock, contex, options.ParentResult);
            if(targetFolder != null) {
                element.Content.Properties["TargetFolderName"].Value = isTargetFolderExpression ? targetFolder : $"\"{targetFolder}\"";
            }

            // The message goes through the same helper as the text fields, so a literal message
            // value is quoted too.
            var (emailMessage, isEmailMessageExpression) = getAttributeOrInArgumentOrNull("MailMessage", xBlock, contex, options.ParentResult);
            if(emailMessage != null) {
                element.Content.Properties["EmailMessage"].Value = isEmailMessageExpression ? emailMessage : $"\"{emailMessage}\"";
            }

            var otherResult = new RuleConvertResult {
                HeadItem = element,
                Parent = options.ParentResult
            };

            _setDisplayName(otherResult, xBlock);

            return otherResult;
        }
    }
}
