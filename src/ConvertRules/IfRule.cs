/*
 * Converts an If block into an IfConvertResult. The condition is read from the Condition attribute
 * or from the If.Condition element for the current language; the single Then activity becomes the
 * then part, and the optional single Else activity becomes the else part. A missing If.Then still
 * produces a then part, a to-do marked "Empty If.Then", so the if is never left without a body.
 */
using System.Linq;
using Helpers;
using SherpaCore;
using SherpaCore.Models;
using UiPathCnv.Business.Sherpa;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    internal class IfRule : Rule<IfRule>
    {
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            _checkIsRuleMatched(xBlock);

            var item = DesignerItem.Create(contex.BlocksPalette, "IfCondition");
            var result = new IfConvertResult
            {
                HeadItem = item,
                Parent = options.ParentResult,
                IdRef = xBlock.IdRef,
            };
            _setDisplayName(result, xBlock);

            var xCondition = xBlock.GetAttribute("Condition");
            if (xCondition is null)
            {
                xCondition = xBlock.FindInChildren("If.Condition").DeepFindInChildren(contex.LangValue).Element.InnerXml();
            }
            (xCondition, _) = xCondition.UnwrapSqureBrakets();
            xCondition = System.Web.HttpUtility.HtmlDecode(xCondition);
            item.Content.Properties["Condition"].Value = convertExpression(xCondition, contex, result);

            var xThen = xBlock.FindInChildren("If.Then");
            if (xThen is null)
            {
                result.AddResult(ToDoConvertResult.Create(xBlock, contex, options, "Empty If.Then"));
            }
            else
            {
                Should.True(() => xThen.Children.Count() == 1);
                xThen = xThen.Children.First();
                // Then and Else activities are converted with this result as their parent and this
                // rule as their parent rule.
                var thenResult = FindRule(xThen).Convert(xThen, contex, options with { ParentResult = result, ParentRule = this });
                result.AddResult(thenResult);
            }

            RuleConvertResult @else = null;
            var xElse = xBlock.FindInChildren("If.Else");

            if (xElse is not null)
            {
                Should.True(() => xElse.Children.Count() == 1);
                xElse = xElse.Children.First();
                @else = FindRule(xElse).Convert(xElse, contex, options with { ParentResult = result, ParentRule = this });

                // A null Else conversion leaves the else part empty.
                if (@else is not null)
                {
                    result.AddToElse(@else);
                }
            }

            return result;
        }
    }
}
