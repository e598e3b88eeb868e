/*
 * Converts a hover UI activity into one MouseOver designer item. It carries over the target
 * selector, the process ID when there is one, and the common properties and display name from the
 * base class, and reads no other activity-specific attribute.
 */
using SherpaCore.Models;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    internal class HoverRule : BaseUiActivityRule<HoverRule>
    {
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            _checkIsRuleMatched(xBlock);
            DesignerItem designerItem = DesignerItem.Create(contex.BlocksPalette, "MouseOver");
            (string selector, string? processId) = _getSelectorAndProcessID(xBlock, options.ParentResult);
            designerItem.Content.Properties["Selector"].Value = selector;
            if (processId != null)
            {
                designerItem.Content.Properties["ProcessID"].Value = processId;
            }

            _setCommonProperties(designerItem, xBlock, contex, options.ParentResult);

            RuleConvertResult conv = new() { HeadItem = designerItem, Parent = options.ParentResult };

            _setDisplayName(conv, xBlock);
            return conv;
        }

    }
}
