/*
 * Converts a flowchart block into a graph of step results rooted at a FlowchartResult, starting
 * from the node named by Flowchart.StartNode and following each step's Next link and each
 * decision's True and False branches. _convertFlowChild is the single entry for every node. A step
 * or decision adds itself to the shared FlowChildResultsList before it follows its outgoing links,
 * so a link that loops back to a node already converted gets that same result and the recursion
 * ends there. Decisions also become IfConvertResult trees whose branches hold the target
 * activities. When the flowchart is nested in another result, it may be wrapped in a
 * ProcessConvertResult.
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
    /// <summary>
    /// Rule for flowchart blocks; the friend interfaces let it set the Next, True and False links
    /// on step and decision results after the linked nodes are converted.
    /// </summary>
    internal class FlowchartRule : Rule<FlowchartRule>, FlowStepResult.IFriendToFlowchartRule, FlowDecisionResult.IFriendToFlowchartRule
    {
        /// <summary>
        /// Checks if destination FlowChild alreay exists. If so means we are in the loop.
        /// If not creates the new one.
        /// </summary>
        private FlowChildResult _convertFlowChild(in XBlock xFlowchart, in XBlock xBlock, in ConvertContext contex,
            in FlowChildResultsList allSteps, in OptionalContext options)
        {
            // Precondition: callers pass only flow-child blocks, found through a Reference or
            // written inline.
            Should.True(FlowChildResult.IsFlowChild(xBlock.ActivityName));

            // The Name attribute is the key that links point at; the same key decides duplicates
            // in FlowChildResultsList.
            var stepReference = xBlock.GetAttribute("Name");
            // A reference already in allSteps means a link has come back to a converted node, as
            // in a loop, so the existing result is reused instead of being converted again.
            if (allSteps.FirstOrDefault(x => x.Reference == stepReference) is FlowChildResult alreadyConverted)
                return alreadyConverted;

            // Anything other than FlowStep or FlowDecision becomes a to-do placeholder so the
            // graph still has a node at that reference. Steps and decisions register themselves,
            // and the placeholder is registered here.
            var flowChild = xBlock.ActivityName switch
            {
                "FlowStep" => _convertFlowStep(xFlowchart, xBlock, contex, in allSteps, in options),
                "FlowDecision" => _convertFlowDecision(xFlowchart, in xBlock, contex, in allSteps, in options),
                _ => new FlowStepResult
                {
                    Reference = stepReference,
                    Activity = ToDoConvertResult.Create(xBlock, contex, in options, ""),
                    Parent = options.ParentResult,
                    IdRef = xBlock.IdRef
                }
            };
            // Steps and decisions have already added themselves inside their converters, so adding
            // them again here would be rejected as a duplicate by FlowChildResultsList.Add.
            if (xBlock.ActivityName is not ("FlowStep" or "FlowDecision"))
            {
                allSteps.Add(flowChild);
            }
            return flowChild;
        }

        /// <summary>
        /// Converts the step's single activity, registers the step, then follows the optional
        /// FlowStep.Next link.
        /// </summary>
        private FlowChildResult _convertFlowStep(XBlock xFlowchart, XBlock xFlowStep, ConvertContext contex,
            in FlowChildResultsList allSteps, in OptionalContext options)
        {
            var stepReference = xFlowStep.GetAttribute("Name");
            // The first child is the activity; a second child, if any, must be FlowStep.Next.
            Should.True(xFlowStep.Children.Count() is 1 or 2);
            var xActivity = xFlowStep.Children.First();
            // The activity is converted by whatever rule matches it, with this rule set as its
            // parent rule.
            var activity = FindRule(xActivity).Convert(xActivity, contex, options with { ParentRule = this });
            // An activity that converts to nothing still needs a node in the graph, so it becomes
            // a to-do prefixed "Empty activity: ".
            if (activity is EmptyConvertResult)
            {
                activity = ToDoConvertResult
                    .Create(xActivity, contex, in options, "Empty activity: ");
            }
            var result = new FlowStepResult
            {
                Reference = stepReference,
                Activity = activity,
                Parent = options.ParentResult,
                IdRef = xFlowStep.IdRef,
            };
            // Important part to avoid stack overflow:                
            allSteps.Add(result);

            if (xFlowStep.Children.Count() == 2)
            {
                var xNextStep = xFlowStep.Children.Last();
                Should.True(xNextStep.ActivityName == "FlowStep.Next");
                Should.True(() => xNextStep.Children.Count() == 1);
                // FlowStep.Next holds either a Reference element, whose inner XML is the target's
                // Name, or the target step written inline.
                var nextStepReference = xNextStep.Children.SingleOrDefault(x => x.ActivityName == "Reference")?.Element?.InnerXml();
                if (nextStepReference is null)
                {
                    xNextStep = xNextStep.Children.First();
                }
                else
                {
                    // Referenced targets are searched for by Name anywhere under the flowchart,
                    // not only among direct children.
                    xNextStep = xFlowchart.DeepFindInChildren(x => x.Name == nextStepReference);
                }
                Should.True(() => FlowChildResult.IsFlowChild(xNextStep.ActivityName));
                var nextStep = _convertFlowChild(in xFlowchart, in xNextStep, contex, in allSteps, in options);
                // The link is set only after the target is converted; in a loop the target may be
                // a result that is still being built further up the call stack.
                FlowStepResult.IFriendToFlowchartRule.setNext(result, nextStep);
            }
            return result;
        }

        /// <summary>
        /// Turns a decision into an IfConvertResult: the condition goes on the IfCondition item,
        /// the True branch becomes the then part and the False branch the else part.
        /// </summary>
        private FlowChildResult _convertFlowDecision(XBlock xFlowchart, in XBlock xBlock,
            ConvertContext contex, in FlowChildResultsList allSteps, in OptionalContext options)
        {
            // Used when a branch is given only as an attribute; referenceRegex picks the reference
            // out of the attribute text, and that node is found by Name and converted.
            FlowChildResult fallbackStepReference(in string referenceAttribute, in FlowChildResultsList allSteps, in OptionalContext options)
            {
                var match = referenceRegex.Match(referenceAttribute);
                Should.True(() => match.Success);
                var reference = match.Value;
                var xBranch = xFlowchart.DeepFindInChildren(x => x.Name == reference);
                return _convertFlowChild(in xFlowchart, in xBranch, contex, in allSteps, in options);
            }
            // A branch can be a FlowDecision.True/False child holding a Reference, a child holding
            // the step inline, or a True/False attribute; when none is present the result is null
            // and that branch stays empty.
            FlowChildResult doBranch(string branchName, in XBlock xBlock, in FlowChildResultsList allSteps, in OptionalContext options)
            {
                Should.True(branchName is "True" or "False");
                var xBranch = xBlock.FindInChildren($"FlowDecision.{branchName}");
                if (xBranch is null)
                {
                    if (xBlock.GetAttribute(branchName) is string reference)
                    {
                        return fallbackStepReference(in reference, in allSteps, in options);
                    }
                }
                else
                {
                    Should.True(() => xBranch.Children.Count() == 1);
                    xBranch = xBranch.Children.First();
                    if (xBranch.ActivityName == "Reference")
                    {
                        var reference = xBranch.Element.InnerXml();
                        xBranch = xFlowchart.DeepFindInChildren(x => x.Name == reference);
                        Should.True(() => FlowChildResult.IsFlowChild(xBranch.ActivityName));
                        return _convertFlowChild(in xFlowchart, in xBranch, contex, in allSteps, in options);
                    }
                    else
                    {
                        Should.True(() => FlowChildResult.IsFlowChild(xBranch.ActivityName));
                        return _convertFlowChild(in xFlowchart, in xBranch, contex, in allSteps, in options);
                    }
                }
                return null;
            }

            var xDisplayName = xBlock.GetAttribute("Name");
            var item = DesignerItem.Create(contex.BlocksPalette, "IfCondition");
            var result = new FlowDecisionResult
            {
                Reference = xDisplayName,
                Parent = options.ParentResult,
                IfResult = new IfConvertResult
                {
                    HeadItem = item,
                    Parent = options.ParentResult,
                    FlowStepReference = xBlock.GetAttribute("Name"),
                    IdRef = xBlock.IdRef,
                },
                IdRef = xBlock.IdRef
            };
            // Registered before the branches are converted, so a branch that leads back to this
            // decision reuses this result.
            allSteps.Add(result);

            var xCondition = xBlock.GetAttribute("Condition");
            if (xCondition is null)
            {
                // Without a Condition attribute the expression sits in a FlowDecision.Condition
                // child, inside the element for the current expression language: its inner XML or,
                // if that is blank, its ExpressionText.
                var xLangCondition = xBlock.FindInChildren("FlowDecision.Condition").DeepFindInChildren(contex.LangValue);
                xCondition = xLangCondition.Element.InnerXml();
                if (string.IsNullOrWhiteSpace(xCondition))
                    xCondition = xLangCondition.GetAttribute("ExpressionText");
            }
            // The expression is HTML-decoded first, and any square brackets around it are removed
            // after that.
            xCondition = System.Web.HttpUtility.HtmlDecode(xCondition);
            var (condition, _) = xCondition.UnwrapSqureBrakets();
            item.Content.Properties["Condition"].Value = convertExpression(condition, contex, result.IfResult);

            var trueStep = doBranch("True", in xBlock, in allSteps, in options);
            // A step contributes its activity and a nested decision contributes its whole if-tree;
            // a to-do placeholder is a FlowStepResult too, so it lands here, and a null branch
            // adds nothing.
            if (trueStep is FlowStepResult flowStepResult)
            {
                result.IfResult.AddResult(flowStepResult.Activity);
            }
            else if (trueStep is FlowDecisionResult flowDecisionResult)
            {
                result.IfResult.AddResult(flowDecisionResult.IfResult);
            }

            var falseStep = doBranch("False", in xBlock, in allSteps, in options);
            if (falseStep is FlowStepResult flowStepResultElse)
            {
                result.IfResult.AddToElse(flowStepResultElse.Activity);
            }
            else if (falseStep is FlowDecisionResult flowDecisionResultElse)
            {
                result.IfResult.AddToElse(flowDecisionResultElse.IfResult);
            }

            // Apart from the if-tree, both targets are also kept as graph links on the decision.
            FlowDecisionResult.IFriendToFlowchartRule.setTrue(result, trueStep);
            FlowDecisionResult.IFriendToFlowchartRule.setFalse(result, falseStep);
            return result;
        }

        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            _checkIsRuleMatched(xBlock);
            // The process name is made from "FC " plus the flowchart's DisplayName, through the
            // context.
            var name = contex.GetNameForNewProcess("FC " + xBlock.GetAttribute("DisplayName"), true);

            var newOption = options with { };
            // The start node is taken from the Reference inside Flowchart.StartNode; the matching
            // node is then found by Name.
            var startNodeReference
                = xBlock.Children.Single(x => x.ActivityName == "Flowchart.StartNode")
                .DeepFindInChildren("Reference").Element.InnerXml();
            var allActivityReferences
                = xBlock.FindAllInChildren("Reference").Select(x => x.Element.InnerXml()).ToList();

            var steps = new FlowChildResultsList();
            var root = new FlowchartResult
            {
                Parent = newOption.ParentResult,
                IdRef = xBlock.IdRef,
                Steps = steps
            };
            var xVaribles = _convertVariblesDeclaration(xBlock, contex, root);
            var xStartNode = xBlock.DeepFindInChildren(x => x.Name == startNodeReference);

            // From here on, the flowchart root is the parent of every converted step.
            newOption = newOption with { ParentResult = root };
            var startStep = _convertFlowChild(xBlock, xStartNode, contex, steps, in newOption);
            // Only steps reachable from the start node are converted; a step no chain leads to is
            // not in Steps. The root is set in place, as its variables and steps hang under it.
            root.StartStep = startStep;

            // A flowchart is wrapped in a process container only when it is nested in another
            // result, a process name is available, and no continue or break inside it is left
            // unhandled; otherwise the bare root is returned.
            if (options.ParentResult is not null
                && !string.IsNullOrEmpty(name)
                && !ProcessConvertResult.HasUnhandledContinueOrBreak(root))
            {
                var item = DesignerItem.Create(contex.BlocksPalette, "ProcessContainer");
                item.Content.DisplayName = name;
                // DiagramName is written as a quoted string literal, e.g. "FC Main" in quotes.
                item.Content.Properties["DiagramName"].Value = $"\"{name}\"";
                var processResult = new ProcessConvertResult { HeadItem = item, ProcessName = name, Root = root, Parent = root.Parent };
                // Important to replace root Parent:
                root.Parent = processResult;
                return processResult;
            }
            return root;
        }
        /// <summary>
        /// Keeps converted nodes unique by Reference; this is the list that both the dedup lookup
        /// and the loop handling depend on.
        /// </summary>
        private class FlowChildResultsList : List<FlowChildResult>
        {
            /// <summary>
            /// Hides List.Add, not overrides it, so the duplicate check applies only to calls made
            /// through the FlowChildResultsList type, as all calls in this class are.
            /// </summary>
            public new void Add(FlowChildResult c)
            {
                bool dublicate = this.Any(x => x.Reference == c.Reference);
                Should.False(dublicate, new ArgumentException($"Dublicate FlowChildResult: {c.Reference}"));
                base.Add(c);
            }

        }
    }
}
