/*
 * Converts assignment blocks into Assign designer items. setProps reads one assignment's target
 * and value arguments and writes them into the numbered VariableN and ExpressionN slots of an
 * item. AssignRule fills slot 1 of a single item. MultipleAssignRule walks each operation of a
 * multiple assignment and spreads them over as many Assign items as needed. When more than one
 * item is made, it wraps them all in a sequence result.
 */
using SherpaCore;
using SherpaCore.Models;
using static SherpaCore.Models.DiagramProperty;
using System;
using System.Collections.Generic;
using System.Linq;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    abstract class AssignBaseRule<TRule> :
        Rule<TRule>
        where TRule : IConvertRule
    {
        protected void setProps(in DesignerItem assign, in XBlock xBlock, ConvertContext contex,
            in RuleConvertResult parentResult,  in int varibleNum = 1, 
            string assignName = "Assign")
        {
            var (to, toIsExp, type) = xBlock
                .GetOutArgument($"{assignName}.To", contex.LangReference);
            // The context variable is looked up only for plain targets. For expression targets it
            // stays null, and the ternary below takes the expression branch, so it is never
            // dereferenced.
            var variable = toIsExp ? null : contex.GetVarible(to, parentResult);
            if (toIsExp)
            {
                to = convertExpression(to, contex, parentResult);
            }
            assign.Content.Properties[$"Variable{varibleNum}"].Value =
                toIsExp ? to : $"${variable.Name}";
            var (value, valueIsExp, valueType) = xBlock
                .GetInArgument($"{assignName}.Value", contex.LangValue);
            // A Logical literal matching true or false, ignoring case, becomes a $-prefixed word
            // with its first character upper-cased; for example, false becomes $False.
            if (!valueIsExp && valueType.Name == "Logical" && value.ToLower() is "true" or "false")
            {
                value = "$" + value.FirstCharToUpper();
            }
            // Text literals are wrapped in double quotes without escaping inner quotes, and other
            // literals such as numbers pass through unchanged.
            assign.Content.Properties[$"Expression{varibleNum}"].Value =
                valueIsExp ? convertExpression(value, contex, parentResult) :
                valueType.Name == "Text" ? $"\"{value}\"" : value;
        }
    }

    class AssignRule : AssignBaseRule<AssignRule>
    {
        protected override RuleConvertResult _convert
            (XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            _checkIsRuleMatched(xBlock);
            var assign = DesignerItem.Create(contex.BlocksPalette, "Assign");
            setProps(assign, xBlock, contex, options.ParentResult);
            var result = new RuleConvertResult { HeadItem = assign, Parent = options.ParentResult };
            _setDisplayName(result, xBlock);
            return result;
        }
    }
        
    
    class MultipleAssignRule : AssignBaseRule<MultipleAssignRule>
    {
        /// <summary>
        /// assignCount starts at 1, and a fresh item is started when it reaches this value, so each
        /// Assign item holds slots 1 to 10; for example, 25 operations give three items with 10, 10
        /// and 5 slots.
        /// </summary>
        const int MAX_ASSIGN_COUNT = 11;

        protected override RuleConvertResult _convert
            (XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            _checkIsRuleMatched(xBlock);
            var assign = DesignerItem.Create(contex.BlocksPalette, "Assign");
            var children = xBlock.FindInChildren("MultipleAssign.AssignOperations")
                .DeepFindInChildren("List").Children.ToList();
            var allAssignBlocks = new List<DesignerItem>();//2個目のAssignを集めたリスト
            int assignCount = 1;//1画面に何個のAssignがあるか。
            var currentAssign = assign;
            foreach (var child in children)
            {
                //MAX_ASSIGN_COUNT個以上AssignがあったらAssignがあったら次のAssignimgを作り直す
                if (assignCount % MAX_ASSIGN_COUNT == 0)
                {
                    currentAssign = DesignerItem.Create(contex.BlocksPalette, "Assign");
                    allAssignBlocks.Add(currentAssign);
                    assignCount = 1;
                }
                setProps(currentAssign, child, contex, options.ParentResult, 
                    assignCount, "AssignOperation");
                assignCount++;
            }

            // The first item is always the head; any extra items were collected in
            // allAssignBlocks, and the first item is not among them.
            var allResult = new RuleConvertResult {HeadItem = assign, Parent = options.ParentResult };

            //Assignは1個しかないので、Sequenceを作る必要はない。
            if (allAssignBlocks.Count == 0) return allResult;

            var seqResult = new SequenceConvertResult { Parent = options.ParentResult };
            seqResult.AddResult(allResult);

            //Assignが2個以上あったら、Sequenceで囲む。
            foreach (var a in allAssignBlocks)
            {
                // Extra items are appended in creation order after the first item's result, and
                // their results get no Parent.
                seqResult.AddResult(new RuleConvertResult {HeadItem=a });
            }

            return seqResult;
        }
    }

    
}
