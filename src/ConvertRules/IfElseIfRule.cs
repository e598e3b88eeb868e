/*
 * Converts an if/else-if block into a chain of nested IfConvertResults. Its condition blocks are
 * read in order: the first, which must be an If, fills the root result; each later block becomes a
 * new IfCondition placed in the else part of the one before; a final Else block goes into the else
 * part of the last one. For blocks If a, ElseIf b, Else c the result is if a then A else (if b
 * then B else C).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Helpers;
using SherpaCore;
using SherpaCore.Models;
using UiPathCnv.Business.Sherpa;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    internal class IfElseIfRule : Rule<IfElseIfRule>
    {
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            _checkIsRuleMatched(xBlock);
            IfConvertResult result = new()
            {
                HeadItem = DesignerItem.Create(contex.BlocksPalette, "IfCondition"),
                Parent = options.ParentResult,
                IdRef = xBlock.IdRef,
            };
            _setDisplayName(result, xBlock);

            // Tail of the chain; null while only the root exists, so else parts go to the root.
            IfConvertResult lastElseIfResult = null;
            List<XBlock> conditionBlocks = xBlock.FindInChildren("IfElseIf.ConditionBlocks")
                                                 .FindInChildren("BindingList")
                                                 .FindAllInChildren("IfElseIfBlock").ToList();

            foreach (var item in conditionBlocks)
            {
                var blockType = item.GetAttribute("BlockType");
                var xThen = item.FindInChildren("IfElseIfBlock.Then");
                Should.True(() => xThen.Children.Count() == 1);
                xThen = xThen.Children.First();
                // Each block's Then holds exactly one activity, converted by the rule that matches
                // it.
                var thenResult = FindRule(xThen).Convert(xThen, contex, options with { ParentResult = lastElseIfResult ?? result, ParentRule = this });

                // Else is handled only when it is the last block; it has no condition, so the loop
                // stops here.
                if (item == conditionBlocks.Last() && blockType == "Else")
                {
                    if (lastElseIfResult == null)
                    {
                        result.AddToElse(thenResult);
                    }
                    else
                    {
                        lastElseIfResult.AddToElse(thenResult);
                    }
                    break;
                }

                // The condition comes from the attribute, or else from the expression element for
                // the current language under IfElseIfBlock.Condition.
                var condition = item.GetAttribute("Condition", true);
                if (condition == null)
                {
                    var xCondition = item.FindInChildren("IfElseIfBlock.Condition").DeepFindInChildren(contex.LangValue);
                    condition = xCondition.Element.InnerXml();
                }
                condition = System.Web.HttpUtility.HtmlDecode(condition);

                if (item == conditionBlocks.First())
                {
                    Should.True(() => blockType == "If");
                    result.HeadItem.Content.Properties["Condition"].Value = convertExpression(condition, contex, result);
                    result.AddResult(thenResult);
                }
                else
                {
                    var elseIf = new IfConvertResult()
                    {
                        HeadItem = DesignerItem.Create(contex.BlocksPalette, "IfCondition"),
                        Parent = lastElseIfResult ?? options.ParentResult,
                        IdRef = xBlock.IdRef,
                    };
                    // Else-if conditions are converted against the root result, not the new
                    // else-if node.
                    elseIf.HeadItem.Content.Properties["Condition"].Value = convertExpression(condition, contex, result);
                    elseIf.AddResult(thenResult);
                    if (lastElseIfResult == null)
                    {
                        result.AddToElse(elseIf);
                    }
                    else
                    {
                        lastElseIfResult.AddToElse(elseIf);
                    }
                    // Moves the tail so the next else-if or the final Else nests one level deeper.
                    lastElseIfResult = elseIf;
                }
            }

            return result;
        }
    }
}
