/*
 * Converts an element-exists UI activity into an ElementExists designer item. The item carries the
 * selector, the optional process ID and the target of the Exists output, and is returned as a
 * UiElementExistsResult rather than a plain RuleConvertResult.
 */
using UiPathCnv.Business;
using UiPathCnv.Business.Models;
using UiPathCnv.Business.UiPath.Models;
using SherpaCore.Models;

namespace UiPathCnv.Business.ConvertRules
{
    internal class UiElementExistsRule : BaseUiActivityRule<UiElementExistsRule>
    {
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            _checkIsRuleMatched(xBlock);
            DesignerItem designerItem = DesignerItem.Create(contex.BlocksPalette, "ElementExists");
            (string selector, string? processId) = _getSelectorAndProcessID(xBlock, options.ParentResult);
            designerItem.Content.Properties["Selector"].Value = selector;
            if (processId != null)
            {
                designerItem.Content.Properties["ProcessID"].Value = processId;
            }

            string? arg = xBlock.GetAttributeOrOutArgumentOrNull("Exists", contex.LangReference).Item1;
            // The Exists output is run through convertExpression and assigned to Result even when
            // it comes back null. No common properties are set on this item.
            arg = RuleBase.convertExpression(arg, contex, options.ParentResult);
            designerItem.Content.Properties["Result"].Value = arg;

            UiElementExistsResult conv = new() { HeadItem = designerItem, Parent = options.ParentResult };

            _setDisplayName(conv, xBlock);
            return conv;
        }

    }
}
