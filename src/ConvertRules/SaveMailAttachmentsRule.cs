/*
 * Converts a UiPath Save Mail Attachments block into a "SaveAttachment" item. It maps FolderPath
 * to PathName, Filter to Filter and Message to Mail, then returns the item under
 * options.ParentResult with its display name set from the block.
 */
#nullable enable

using SherpaCore.Models;
using UiPathCnv.Business.UiPath.Models;
using static UiPathCnv.Business.ConvertRules.RuleBase;

namespace UiPathCnv.Business.ConvertRules {
    internal class SaveMailAttachmentsRule : Rule<SaveMailAttachmentsRule> {
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options) {
            _checkIsRuleMatched(xBlock);

            var element = DesignerItem.Create(contex.BlocksPalette, "SaveAttachment");

            // Each value comes from an attribute or in-argument. Null skips the property, an
            // expression is kept, and a literal such as C:\Temp gets double quotes around it.
            var (pathName, isPathNameExpression) = getAttributeOrInArgumentOrNull("FolderPath", xBlock, contex, options.ParentResult);
            if(pathName != null) {
                element.Content.Properties["PathName"].Value = isPathNameExpression ? pathName : $"\"{pathName}\"";
            }

            // Filter is optional in the same way, so when it is absent the item keeps its palette
            // default.
            var (filter, isFilterExpression) = getAttributeOrInArgumentOrNull("Filter", xBlock, contex, options.ParentResult);
            if(filter != null) {
                element.Content.Properties["Filter"].Value = isFilterExpression ? filter : $"\"{filter}\"";
            }

            var (mail, isMailExpression) = getAttributeOrInArgumentOrNull("Message", xBlock, contex, options.ParentResult);
            if(mail != null) {
                element.Content.Properties["Mail"].Value = isMailExpression ? mail : $"\"{mail}\"";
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
