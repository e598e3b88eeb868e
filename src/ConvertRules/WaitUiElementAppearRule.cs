/*
 * Converts a wait-for-element UI activity into a WaitElementAppear designer item with the selector
 * and the optional process ID. It adds only the display name and applies no common properties.
 */
using UiPathCnv.Business;
using UiPathCnv.Business.Models;
using UiPathCnv.Business.UiPath.Models;
using SherpaCore.Models;

namespace UiPathCnv.Business.ConvertRules
{
    internal class WaitUiElementAppearRule : BaseUiActivityRule<WaitUiElementAppearRule>
    {
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            _checkIsRuleMatched(xBlock);
            DesignerItem designerItem = DesignerItem.Create(contex.BlocksPalette, "WaitElementAppear");
            (string selector, string? processId) = _getSelectorAndProcessID(xBlock, options.ParentResult);
            designerItem.Content.Properties["Selector"].Value = selector;
            if (processId != null)
            {
                designerItem.Content.Properties["ProcessID"].Value = processId;
            }
            // The wait condition is always Appear and is not taken from the block.
            designerItem.Content.Properties["AppearType"].Value = "Appear";

            RuleConvertResult conv = new() { HeadItem = designerItem, Parent = options.ParentResult };

            _setDisplayName(conv, xBlock);
            return conv;
        }

    }
}
