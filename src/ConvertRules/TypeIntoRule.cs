/*
 * Converts a type-into UI activity into a PressKeys designer item. Its keys value is the Text
 * input, with each embedded [k(...)] key token rewritten through convertUipKey.
 */
using System.Text.RegularExpressions;
using SherpaCore.Models;
using Helpers;
using UiPathCnv.Business.Models;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    internal class TypeIntoRule : BaseUiActivityRule<TypeIntoRule>
    {
        /// <summary>
        /// Matches tokens such as [k(enter)] and captures the word characters inside the
        /// parentheses as the key group.
        /// </summary>
        private static readonly Regex uipKeyRegex = new Regex(@"\[k\((?<key>\w+)\)\]");
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            _checkIsRuleMatched(xBlock);
            DesignerItem designerItem = DesignerItem.Create(contex.BlocksPalette, "PressKeys");
            (string selector, string? processId) = _getSelectorAndProcessID(xBlock, options.ParentResult);
            designerItem.Content.Properties["Selector"].Value = selector;
            if (processId != null)
            {
                designerItem.Content.Properties["ProcessID"].Value = processId;
            }

            string? text;
            bool isVariable;
            (text, isVariable) = getAttributeOrInArgumentOrNull("Text", xBlock, contex, options.ParentResult, false);
            // Without a Text value, KeysValue is not set.
            if (text != null)
            {
                // The rewrite runs on variable expressions as well as on literals, and only after
                // it are literals wrapped in double quotes.
                text = text.ReplaceWithGroup(uipKeyRegex, "key", (g) => convertUipKey(g));
                designerItem.Content.Properties["KeysValue"].Value =
                    isVariable ? text : $"\"{text}\"";
            }

            _setCommonProperties(designerItem, xBlock, contex, options.ParentResult);

            RuleConvertResult conv = new() { HeadItem = designerItem, Parent = options.ParentResult };

            _setDisplayName(conv, xBlock);
            return conv;
        }

    }
}
