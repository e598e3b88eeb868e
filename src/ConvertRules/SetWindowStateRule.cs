/*
 * Converts the maximize, minimize, hide and show window activities into SetWindowState designer
 * items. The generic abstract base does the whole conversion, and each of the four concrete rules
 * only calls it with a fixed NewState value. Unlike the selector-based rules, the item targets a
 * process looked up from the block's Window value, and no common properties are added.
 */
using UiPathCnv.Business;
using UiPathCnv.Business.Models;
using UiPathCnv.Business.UiPath.Models;
using SherpaCore.Models;

namespace UiPathCnv.Business.ConvertRules
{
    internal abstract class SetWindowStateRule<TRule> : BaseUiActivityRule<TRule> where TRule : IConvertRule
    {
        /// <summary>
        /// Returns one item under parentResult. Its Process is the id that _getProcessIdOrNull
        /// returns for the Window field, and its NewState is the given state text.
        /// </summary>
        protected RuleConvertResult _convertSetWindowState(XBlock xBlock, ConvertContext contex, in RuleConvertResult parentResult, in string state)
        {
            _checkIsRuleMatched(xBlock);
            DesignerItem designerItem = DesignerItem.Create(contex.BlocksPalette, "SetWindowState");
            string processId = _getProcessIdOrNull(xBlock, contex, parentResult, "Window");
            designerItem.Content.Properties["Process"].Value = processId;
            designerItem.Content.Properties["NewState"].Value = state;

            RuleConvertResult conv = new() { HeadItem = designerItem, Parent = parentResult };
            _setDisplayName(conv, xBlock);
            return conv;
        }
    }

    internal class MaximizeWindowRule : SetWindowStateRule<MaximizeWindowRule>
    {
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            return _convertSetWindowState(xBlock, contex, options.ParentResult, "Maximized");
        }
    }

    internal class MinimizeWindowRule : SetWindowStateRule<MinimizeWindowRule>
    {
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            return _convertSetWindowState(xBlock, contex, options.ParentResult, "Minimized");
        }
    }

    internal class HideWindowRule : SetWindowStateRule<HideWindowRule>
    {
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            return _convertSetWindowState(xBlock, contex, options.ParentResult, "Hide");
        }
    }

    internal class ShowWindowRule : SetWindowStateRule<ShowWindowRule>
    {
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            // Show maps to the Normal state, not to a state of its own name.
            return _convertSetWindowState(xBlock, contex, options.ParentResult, "Normal");
        }
    }

}
