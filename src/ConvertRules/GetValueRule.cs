/*
 * Converts a get-value UI activity into one GetUIText designer item. It copies the selector and
 * optional process ID, maps the Value output argument to the item's Result, and applies the common
 * properties and display name before returning one result under the caller's parent.
 */
using UiPathCnv.Business;
using UiPathCnv.Business.Models;
using UiPathCnv.Business.UiPath.Models;
using SherpaCore.Models;

namespace UiPathCnv.Business.ConvertRules
{
    internal class GetValueRule : BaseUiActivityRule<GetValueRule>
    {
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            _checkIsRuleMatched(xBlock);
            DesignerItem designerItem = DesignerItem.Create(contex.BlocksPalette, "GetUIText");
            (string selector, string? processId) = _getSelectorAndProcessID(xBlock, options.ParentResult);
            designerItem.Content.Properties["Selector"].Value = selector;
            if (processId != null)
            {
                designerItem.Content.Properties["ProcessID"].Value = processId;
            }
            // Result is set only when the output argument's value is a string, and the name gets a
            // leading dollar sign, so total becomes $total.
            if (xBlock.GetOutArgument("Value", contex.LangReference).argumentValue is string outValue)
            {
                designerItem.Content.Properties["Result"].Value = $"${outValue}";
            }

            _setCommonProperties(designerItem, xBlock, contex, options.ParentResult);

            RuleConvertResult conv = new() { HeadItem = designerItem, Parent = options.ParentResult };

            _setDisplayName(conv, xBlock);
            return conv;
        }

    }
}
