/*
 * Converts While and InterruptibleWhile activities into a While head item whose Condition is the
 * converted loop condition and whose single child is the converted body, if there is one. Both
 * rule classes add no code and share this conversion through the generic base.
 */
using System.Web;
using UiPathCnv.Business.UiPath.Models;
using Helpers;
using SherpaCore;
using SherpaCore.Models;

namespace UiPathCnv.Business.ConvertRules;

internal abstract class BaseWhileRule<TRule> : Rule<TRule> where TRule : IConvertRule
{
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex,
        in OptionalContext options)
    {
        _checkIsRuleMatched(xBlock);

        var whileResult = new WhileConvertResult
        {
            HeadItem = DesignerItem.Create(contex.BlocksPalette, nameof(While)),
            Parent = options.ParentResult,
            IdRef = xBlock.IdRef
        };
        var result = whileResult as RuleConvertResult;
        _setDisplayName(result, xBlock);
        // The variables block is returned so it can be left out when the body child is picked
        // below.
        var xVaribles = _convertVariblesDeclaration(xBlock, contex, result);

        var xBody = xBlock.FindInChildren(Name + ".Body");
        // Without a Name + ".Body" element, the body is taken from the direct block children. With
        // one, it is that element's children other than the variables block, and at most one child
        // is allowed.
        var children = xBody == null ? xBlock.Children.Where(x => x.IsBlock) : xBody.Children.Where(x=>x != xVaribles);
        Should.True(children.Count() <= 1);
        if (children.Count() == 1)
        {
            var childRule = RuleBase.FindRule(children.First());
            var childRes =
                childRule.Convert(children.First(), contex, options with { ParentResult = whileResult, ParentRule = this });
            whileResult.AddResult(childRes);
        }

        // The condition comes from the Condition attribute, else from the Name + ".Condition"
        // child. That is the lang-value element's inner XML, or its ExpressionText when that is
        // blank, or the child's own inner XML when no lang-value element exists.
        var condition = xBlock.GetAttribute("Condition", false);
        if (condition == null)
        {
            var conditionXBlock = xBlock.FindInChildren(Name + ".Condition");
            var langConditionXBlock = conditionXBlock.DeepFindInChildren(contex.LangValue);
            if (langConditionXBlock == null)
                condition = conditionXBlock.Element.InnerXml();
            else
            {
                condition = langConditionXBlock.Element.InnerXml();
                if(string.IsNullOrWhiteSpace(condition))
                    condition = langConditionXBlock.GetAttribute("ExpressionText", false);
            }
        }

        // Brackets are stripped and entities decoded before conversion, e.g. "[x &lt; 5]" becomes
        // "x < 5".
        var (unWrapped, _) = condition.UnwrapSqureBrakets();
        condition = HttpUtility.HtmlDecode(unWrapped);
        whileResult.HeadItem.Content.Properties["Condition"].Value =
            RuleBase.convertExpression(condition, contex, options.ParentResult);

        return whileResult;
    }
}

internal class InterruptibleWhileRule : BaseWhileRule<InterruptibleWhileRule>
{
}

internal class WhileRule : BaseWhileRule<WhileRule>
{
}
