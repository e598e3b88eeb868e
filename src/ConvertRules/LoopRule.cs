/*
 * Shared base for loop rules: converts the single activity inside the loop's "<Name>.Body" child
 * and attaches its result to the loop result.
 */
using System;
using System.Linq;
using System.Text;
using UiPathCnv.Business.Sherpa;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules;

internal abstract class LoopRule<TRule>: Rule<TRule> where TRule : IConvertRule
{
    protected void _convertBody(in LoopConvertResult loopResult, in XBlock xBlock, in ConvertContext contex)
    {
        XBlock xBody = xBlock.FindInChildren($"{Name}.Body");

        // The body must hold at most one activity; when it holds none, nothing is added.
        Helpers.Should.True(xBody.Children.Count() <= 1);
        if (xBody.Children.Count() == 1) //Body could be empty
        {
            IConvertRule rule = FindRule(xBody.Children.First());
            RuleConvertResult result = rule.Convert(xBody.Children.First(), contex, new OptionalContext { ParentResult = loopResult, ParentRule = this });
            loopResult.AddResult(result);
        }
    }
}
