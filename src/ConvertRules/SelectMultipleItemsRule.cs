/*
 * Converts a multi-select UI activity into a sequence of SelectOption designer items, one per item
 * to select. The MultipleItems value is first turned into a list of finished expressions. Each
 * entry then gets its own item with the same selector, process ID, common properties and display
 * name. All of them are gathered into one SequenceConvertResult tagged with the block's IdRef.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UiPathCnv.Business;
using UiPathCnv.Business.Models;
using UiPathCnv.Business.UiPath.Models;
using SherpaCore.Models;

namespace UiPathCnv.Business.ConvertRules
{
    internal class SelectMultipleItemsRule : BaseUiActivityRule<SelectMultipleItemsRule>
    {
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            _checkIsRuleMatched(xBlock);
            // we expect activity to contain assignment of MultipleItems to work with list
            (string selector, string? processId) = _getSelectorAndProcessID(xBlock, options.ParentResult);

            List<string> multipleItemsList = new();
            var (itemslist, isVatiable) = getAttributeOrInArgumentOrNull("MultipleItems", xBlock, contex, options.ParentResult);
            // Example: the variable text {"a", "b"} gives the two entries "a" and "b" with their
            // quotes kept, while the literal x gives the single entry "x".
            if (itemslist != null)
            {
                // Only a variable in braces is split. It is split on commas and each part is
                // trimmed; the parts keep their own quotes.
                if (isVatiable && itemslist.StartsWith('{') && itemslist.EndsWith('}'))
                {
                    // {"i1", "i2"}
                    multipleItemsList.AddRange(
                        itemslist.TrimStart('{').TrimEnd('}').Split(',').Select(i => i.Trim())
                    );
                }
                else
                {
                    // "i1", or a variable holding the items
                    multipleItemsList.Add(isVatiable ? itemslist : $"\"{itemslist}\"");
                }
            }
            // A missing MultipleItems value leaves the list empty, and this check rejects that
            // case, so the rule needs at least one item to select.
            Should.True(() => multipleItemsList.Count > 0);

            SequenceConvertResult sequenceConvertResult = new() { Parent = options.ParentResult, IdRef = xBlock.IdRef };
            foreach (string item in multipleItemsList)
            {
                DesignerItem designerItem = DesignerItem.Create(contex.BlocksPalette, "SelectOption");
                // The entry is already a finished expression, either quoted or a variable, so it
                // is assigned without further wrapping.
                designerItem.Content.Properties["UITextValue"].Value = item;
                _setCommonProperties(designerItem, xBlock, contex, options.ParentResult);

                designerItem.Content.Properties["Selector"].Value = selector;
                if (processId != null)
                {
                    designerItem.Content.Properties["ProcessID"].Value = processId;
                }

                RuleConvertResult conv = new() { HeadItem = designerItem, Parent = options.ParentResult };
                _setDisplayName(conv, xBlock);
                sequenceConvertResult.AddResult(conv);
            }
            
            return sequenceConvertResult;
        }
    }
}
