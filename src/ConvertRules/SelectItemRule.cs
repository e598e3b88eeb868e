/*
 * Converts a select-item UI activity into one SelectOption designer item with the selector, the
 * optional process ID and the chosen item, then adds the common properties and display name.
 */
using UiPathCnv.Business;
using UiPathCnv.Business.Models;
using UiPathCnv.Business.UiPath.Models;
using SherpaCore.Models;

namespace UiPathCnv.Business.ConvertRules
{
    internal class SelectItemRule : BaseUiActivityRule<SelectItemRule>
    {
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            _checkIsRuleMatched(xBlock);
            DesignerItem designerItem = DesignerItem.Create(contex.BlocksPalette, "SelectOption");
            (string selector, string? processId) = _getSelectorAndProcessID(xBlock, options.ParentResult);
            designerItem.Content.Properties["Selector"].Value = selector;
            if (processId != null)
            {
                designerItem.Content.Properties["ProcessID"].Value = processId;
            }

            string? item;
            bool isVariable;
            (item, isVariable) = getAttributeOrInArgumentOrNull("Item", xBlock, contex, options.ParentResult);
            if (item != null)
            {
                // A variable expression is used as it stands, while a literal is wrapped in double
                // quotes, so the item Red becomes "Red". With no Item value, UITextValue is not
                // set here.
                designerItem.Content.Properties["UITextValue"].Value = isVariable ? item : $"\"{item}\"";
            }

            _setCommonProperties(designerItem, xBlock, contex, options.ParentResult);

            RuleConvertResult conv = new() { HeadItem = designerItem, Parent = options.ParentResult };

            _setDisplayName(conv, xBlock);
            return conv;
        }

    }
}
