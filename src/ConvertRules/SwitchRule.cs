/*
 * Converts a UiPath switch into a SwitchCase block whose head carries the switch expression and up
 * to five case conditions. The default branch and the Switch.Expression child are handled apart
 * from the cases. Cases beyond the fifth go into a chain of nested SwitchCase blocks, five per
 * block, each repeating the same expression. The default result is attached to the last block of
 * that chain.
 */
namespace UiPathCnv.Business.ConvertRules
{
    using Helpers;
    using SherpaCore;
    using SherpaCore.Models;
    using System.Collections.Generic;
    using System.Linq;
    using UiPath = UiPath;

    internal class SwitchRule : Rule<SwitchRule>
    {
        protected override RuleConvertResult _convert(UiPath.Models.XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            _checkIsRuleMatched(in xBlock);

            SwitchConvertResult result = new SwitchConvertResult()
            { HeadItem = DesignerItem.Create(contex.BlocksPalette, "SwitchCase"), 
                Parent = options.ParentResult, IdRef = xBlock.IdRef };
            // Only the first child of Switch.Default is converted; the default is attached after
            // all cases.
            RuleConvertResult defaultResult = null;
            _setDisplayName(result, xBlock);
            Dictionary<string, RuleConvertResult> extraCasesDic = new();

            foreach (var xChild in xBlock.Children)
            {
                if (xChild.ActivityName == "Switch.Default")
                {
                    if (xChild.Children.Count() > 0)
                    {
                        var defaultRule = RuleBase.FindRule(xChild.Children.First());
                        var elemRes = defaultRule.Convert(xChild.Children.First(), contex, options with { ParentResult = result, ParentRule = this });
                        defaultResult = elemRes;
                    }
                    continue;
                }
                if (xChild.ActivityName == "Switch.Expression")
                {
                    // The expression may be set only once; a second Switch.Expression child fails
                    // the check.
                    var exprStr = RuleBase.convertValue(in xChild, contex, result).Item2.ToString();
                    Should.True(() => string.IsNullOrWhiteSpace(result.HeadItem.Content.Properties["Statement"].Value));
                    result.HeadItem.Content.Properties["Statement"].Value = RuleBase.convertExpression(in exprStr, in contex, options.ParentResult);
                    continue;
                }   
                var childKey = xChild.GetAttribute("Key");
                var rule = RuleBase.FindRule(xChild);
                var chRes = rule.Convert(xChild, contex, options with { ParentResult = result, ParentRule = this });
                // A case that converts to nothing gets no slot, as AddToCase would drop it.
                if (chRes is EmptyConvertResult)
                {
                    continue;
                }
                // The first five non-empty cases fill Condition1 to Condition5 on the head, in
                // order. Later ones are collected by key, which must be unique.
                if (result.AllCasesKeys.Count() < 5)
                {
                    result.HeadItem.Content.Properties[$"Condition{result.AllCasesKeys.Count() + 1}"].Value = childKey;
                    result.AddToCase(in childKey, in chRes);
                    continue;
                }

                Should.False(() => extraCasesDic.ContainsKey(childKey));
                extraCasesDic[childKey] = chRes;
            }

            // Without a Switch.Expression child the expression is the Expression attribute.
            if (string.IsNullOrWhiteSpace(result.HeadItem.Content.Properties["Statement"].Value))
            {
                result.HeadItem.Content.Properties["Statement"].Value = _getAttributeValue("Expression", xBlock, contex, options.ParentResult).Expression;
            }

            // With five or fewer cases, the default becomes a plain result of the root switch.
            if (extraCasesDic.Count == 0)
            {
                if (defaultResult is not null)
                {
                    result.AddResult(in defaultResult);
                }
                return result;
            }

            // Every fifth extra case starts a new nested switch, added under the previous one.
            // With 12 cases, 5 sit on the root, 5 on the first nested switch and 2 on the second,
            // which also receives the default.
            int count = 0;
            SwitchConvertResult parentSwitchRes = result;
            foreach (var elem in extraCasesDic)
            {
                // The position within the current block gives the condition slot, e.g. count 7
                // uses Condition3.
                var i = count % 5;
                if (i == 0)
                {
                    SwitchConvertResult newCaseParent = new SwitchConvertResult()
                    { HeadItem = DesignerItem.Create(contex.BlocksPalette, "SwitchCase"), 
                        Parent = result, IdRef = xBlock.IdRef };
                    // Each nested switch repeats the root's already converted statement.
                    newCaseParent.HeadItem.Content.Properties["Statement"].Value = result.HeadItem.Content.Properties["Statement"].Value;
                    parentSwitchRes.AddResult(newCaseParent);
                    parentSwitchRes = newCaseParent;
                }
                parentSwitchRes.HeadItem.Content.Properties[$"Condition{i + 1}"].Value = elem.Key;
                parentSwitchRes.AddToCase(elem.Key, elem.Value);
                count++;
            }
            if (defaultResult is not null)
            {
                parentSwitchRes.AddResult(in defaultResult);
            }
            return result;
        }
    }
}
