/*
 * Converts a highlight UI activity into a HighlightElement designer item with selector, optional
 * process ID, color and duration. The color is the only value reshaped. A variable expression is
 * copied as it is, while a literal becomes a quoted hex string, built either from comma-separated
 * decimal channels or through a color-name lookup.
 */
using System.Text.RegularExpressions;
using SherpaCore.Models;
using Helpers;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    internal class HighlightRule : BaseUiActivityRule<HighlightRule>
    {
        /// <summary>
        /// Matches three or four comma-separated decimal numbers, alpha first when there are four,
        /// with free whitespace around them; nothing else may be in the string.
        /// </summary>
        private static readonly Regex argbColorRegex = new Regex(@"^\s*((?<a>\d+),\s*)?(?<r>\d+),\s*(?<g>\d+),\s*(?<b>\d+)\s*$");

        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            _checkIsRuleMatched(xBlock);
            DesignerItem designerItem = DesignerItem.Create(contex.BlocksPalette, "HighlightElement");
            (string selector, string? processId) = _getSelectorAndProcessID(xBlock, options.ParentResult);
            designerItem.Content.Properties["Selector"].Value = selector;
            if (processId != null)
            {
                designerItem.Content.Properties["ProcessID"].Value = processId;
            }

            string? color;
            bool isVariable;
            (color, isVariable) = getAttributeOrInArgumentOrNull("Color", xBlock, contex, options.ParentResult);
            if (color != null)
            {
                if (isVariable)
                {
                    designerItem.Content.Properties["HighlightColor"].Value = color;
                }
                else
                {
                    var m = argbColorRegex.Match(color);
                    if (m.Success)
                    {
                        var r = int.Parse(m.Groups["r"].Value);
                        var g = int.Parse(m.Groups["g"].Value);
                        var b = int.Parse(m.Groups["b"].Value);
                        // Each channel becomes two uppercase hex digits, and alpha leads only when
                        // given: "255, 0, 128" gives #FF0080 and "128, 255, 0, 0" gives #80FF0000.
                        color = $"#{(m.Groups["a"].Success ? int.Parse(m.Groups["a"].Value).ToString("X2") : "")}{r:X2}{g:X2}{b:X2}";
                    }
                    else
                    {
                        // transform colors like "Blue" into hex colors
                        color = ColorHelper.ColorNameToHex(color);
                    }

                    designerItem.Content.Properties["HighlightColor"].Value = $"\"{color}\"";
                }
            }

            // The highlight time is copied as the returned expression with no unit change; only
            // the Expression half of the tuple is used, so a literal is not quoted here.
            string? time = getAttributeOrInArgumentOrNull("HighlightTime", xBlock, contex, options.ParentResult).Expression;
            if (time != null)
            {
                designerItem.Content.Properties["HighlightTime"].Value = time;
            }

            _setCommonProperties(designerItem, xBlock, contex, options.ParentResult);

            RuleConvertResult conv = new() { HeadItem = designerItem, Parent = options.ParentResult };

            _setDisplayName(conv, xBlock);
            return conv;
        }

    }
}
