/*
 * Converts a set-value UI activity into one SetUIText designer item. The item carries the
 * selector, the optional process ID and the text to enter, plus the common properties and display
 * name.
 */
using UiPathCnv.Business;
using UiPathCnv.Business.Models;
using UiPathCnv.Business.UiPath.Models;
using SherpaCore.Models;

namespace UiPathCnv.Business.ConvertRules
{
    internal class SetValueRule : BaseUiActivityRule<SetValueRule>
    {
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            _checkIsRuleMatched(xBlock);
            DesignerItem designerItem = DesignerItem.Create(contex.BlocksPalette, "SetUIText");
            (string selector, string? processId) = _getSelectorAndProcessID(xBlock, options.ParentResult);
            designerItem.Content.Properties["Selector"].Value = selector;
            if (processId != null)
            {
                designerItem.Content.Properties["ProcessID"].Value = processId;
            }

            string? text;
            bool isVariable;
            (text, isVariable) = getAttributeOrInArgumentOrNull("Text", xBlock, contex, options.ParentResult);
            if (text != null)
            {
                // Literal text gets double quotes, so hello becomes "hello", while a variable
                // expression is copied as it is. Without a Text value, UITextValue is not set at
                // all.
                designerItem.Content.Properties["UITextValue"].Value = isVariable ? text : $"\"{text}\"";
            }

            _setCommonProperties(designerItem, xBlock, contex, options.ParentResult);

            RuleConvertResult conv = new() { HeadItem = designerItem, Parent = options.ParentResult };

            _setDisplayName(conv, xBlock);
            return conv;
        }

    }
}
