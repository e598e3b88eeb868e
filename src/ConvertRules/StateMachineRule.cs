/*
 * Converts a UiPath state machine into a process whose root holds one converted result per state,
 * with the initial state first. Each state becomes a process call. Its entry activities, every
 * transition trigger's activities and its exit activities are converted, in that order, into one
 * collapsible container. Each transition becomes an if-block carrying its condition and action,
 * tagged with the target state's name. Parent links are fixed after construction because parents
 * are created after their children.
 */
namespace UiPathCnv.Business.ConvertRules
{
    using Helpers;
    using SherpaCore;
    using SherpaCore.Models;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using UiPath = UiPath;

    internal class StateMachineRule : Rule<StateMachineRule>
    {
        /// <summary>
        /// Converts each child block with the given container as parent result, keeping the
        /// caller's ParentRule. Every non-empty result is added to the container in input order.
        /// </summary>
        internal static void ip(in ContainerConvertResult container, in IEnumerable<UiPath.Models.XBlock> xChildren, 
            in ConvertContext contex, in OptionalContext options)
        {
            foreach (var xChild in xChildren)
            {
                var rule = RuleBase.FindRule(xChild);
                var elemRes = rule.Convert(xChild, contex, options with { ParentResult = container });
                if (elemRes is EmptyConvertResult)
                {
                    continue;
                }

                container.AddResult(in elemRes);
            }
        }

        private static StateConvertResult convertState(in UiPath.Models.XBlock xState, in ConvertContext contex,
            in OptionalContext options)
        {
            // The variables block is converted, but the returned result is not used.
            var varEntry = xState.FindInChildren("State.Variables");
            if (varEntry != null)
            {
                RuleBase.FindRule(varEntry).Convert(varEntry, contex, in options);
            }
            // This is the head of the state's body; its Parent is replaced by the state result
            // once that exists.
            var containerStart = new SequenceConvertResult()
            {
                HeadItem = DesignerItem.Create(contex.BlocksPalette, "CollapseContainer"),
                Parent = options.ParentResult,
                SherpaFolder = options.SherpaFolder
            };

            var xEntry = xState.FindInChildren("State.Entry");
            if (xEntry != null)
            {
                ip(containerStart, xEntry.Children, in contex, in options);
            }

            string id = xState.GetAttribute("Name");

            var xTransitions = xState.FindInChildren("State.Transitions");
            var transRess = new List<TransitionResult>();
            TransitionResult trueTransRes = null;

            if (xTransitions != null)
            {
                foreach (var xTransition in xTransitions.FindAllInChildren("Transition"))
                {
                    var xActionBox = xTransition.FindInChildren("Transition.Trigger");
                    if (xActionBox != null)
                    {
                        ip(containerStart, xActionBox.Children, in contex, in options);
                    }

                    // The target name comes from a nested State's Name attribute, or otherwise
                    // from the inner XML of a Reference element.
                    var xTo = xTransition.FindInChildren("Transition.To");
                    var xRef = xTo.FindInChildren("State");
                    var transTo = xRef != null ? xRef.GetAttribute("Name")
                        : xTo.FindInChildren("Reference").Element.InnerXml();

                    var txtIf = transTo;
                    var ifHeaderDS = DesignerItem.Create(contex.BlocksPalette, "IfCondition");

                    // Condition text is taken first from the language-specific expression element
                    // (its ExpressionText attribute, else its inner XML). Failing that, it comes
                    // from the raw inner XML of Transition.Condition, unwrapped.
                    var xCondition = xTransition.FindInChildren("Transition.Condition");
                    var xLangCondition = xCondition?.DeepFindInChildren(contex.LangValue);
                    var txtXCond = xLangCondition?.GetAttribute("ExpressionText")
                        ?? xLangCondition?.Element?.InnerXml();
                    if (string.IsNullOrWhiteSpace(txtXCond))
                    {
                        txtXCond = (xCondition?.Element?.InnerXml())?.UnwrapSqureBrakets().Item1;
                    }
                    // A transition with no condition text gets "$True"; the check asserts that no
                    // earlier transition was already recorded as always true.
                    if (string.IsNullOrWhiteSpace(txtXCond))
                    {
                        Should.True(() => trueTransRes == null);
                        ifHeaderDS.Content.Properties["Condition"].Value = "$True";
                    }
                    else
                    {
                        // HTML entities are decoded before expression conversion, so "x &lt; 5"
                        // reaches it as "x < 5".
                        txtXCond = txtXCond.UnwrapSqureBrakets().Item1;
                        txtXCond = HttpUtility.HtmlDecode(txtXCond);
                        ifHeaderDS.Content.Properties["Condition"].Value = RuleBase.convertExpression(in txtXCond, in contex, containerStart);
                    }

                    var ifRes = new IfConvertResult()
                    {
                        HeadItem = ifHeaderDS,
                        Parent = containerStart
                    };
                    // At most one action activity is expected; it is converted with the if-block
                    // as parent and added as its body.
                    var xAction = xTransition.FindInChildren("Transition.Action");
                    if (xAction != null && xAction.Children.Count() > 0)
                    {
                        Should.True(() => xAction.Children.Count() == 1);
                        xAction = xAction.Children.First();
                        var rule = RuleBase.FindRule(xAction);
                        var resAction = rule.Convert(xAction, contex, options with { ParentResult = ifRes });
                        ifRes.AddResult(in resAction);
                    }
                    
                    var transRes = new TransitionResult(in txtIf, in ifRes) { IdRef = xTransition.IdRef,
                        Parent = options.ParentResult, SherpaFolder = options.SherpaFolder };

                    transRess.Add(transRes);
                    // When several transitions are always true, only the last one is remembered.
                    if (ifRes.IsAllwaysTrue)
                    {
                        trueTransRes = transRes;
                    }
                }
            }

            var xExit = xState.FindInChildren("State.Exit");
            if (xExit != null)
            {
                ip(containerStart, xExit.Children, in contex, in options);
            }
            // The process name derives from DisplayName, falling back to IdRef, while the call's
            // shown name keeps the raw DisplayName attribute.
            var dispName = xState.GetAttribute("DisplayName") ?? xState.IdRef;
            var procName = contex.GetNameForNewProcess(dispName, true);
            var sherpaCall = DesignerItem.Create(contex.BlocksPalette, "ProcessContainer");
            sherpaCall.Content.DisplayName = xState.GetAttribute("DisplayName");
            // DiagramName holds the name as a quoted string, e.g. procName Init gives "Init" with
            // the quotes.
            sherpaCall.Content.Properties["DiagramName"].Value = "\"" + procName + "\"";

            // The always-true transition is moved to the front, e.g. [A, B, C] with B always true
            // becomes [B, A, C]; the others keep their order.
            if (trueTransRes is not null)
            {
                var index = transRess.IndexOf(trueTransRes);
                transRess.RemoveAt(index);
                transRess.Insert(0, trueTransRes);
            }
            var stateResult = new StateConvertResult(in id, transRess)
            {
                HeadItem = sherpaCall,
                ProcessName = procName,
                IdRef = xState.IdRef,

                Root = containerStart,

                Parent = options.ParentResult,
                SherpaFolder = options.SherpaFolder
            };
            // Reassigned now because the container was created before the state result.
            containerStart.Parent = stateResult;
            return stateResult;
        }

        protected override RuleConvertResult _convert(UiPath.Models.XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            _checkIsRuleMatched(in xBlock);

            var states = xBlock.DeepFindAllInChildren("State");
            var sherpaFolder = contex.AddUniqueSherpaFolder(xBlock.IdRef);
            var stateResults = new List<StateConvertResult>();

            // The state list is handed to the root before it is filled; states are added and
            // reordered on this same list afterwards.
            var sherpaRoot = new StateMachineConvertResult(stateResults) { SherpaFolder = sherpaFolder };
            // All state conversions run with the machine as ParentRule, the root as ParentResult
            // and the new unique folder.
            var contextCopy = options with { SherpaFolder = sherpaFolder, ParentRule = this, ParentResult = sherpaRoot };
            var varEntry = xBlock.FindInChildren("StateMachine.Variables");
            if (varEntry != null)
            {
                RuleBase.FindRule(varEntry).Convert(varEntry, contex, in contextCopy);
            }
            foreach (var state in states)
            {
                var stateResult = convertState(in state, in contex, in contextCopy);
                stateResults.Add(stateResult);
            }

            // The InitialState attribute must contain a match for referenceRegex, and exactly one
            // state must carry that reference, or Single throws.
            var match = RuleBase.referenceRegex.Match(xBlock.GetAttribute("InitialState"));
            Should.True(() => match.Success);
            var startReference = match.Value;
            var stateStart = stateResults.Single(s => s.Reference == startReference);
            stateStart.Parent = sherpaRoot;
            // The initial state is moved to index 0; the others keep their order.
            int i = stateResults.IndexOf(stateStart);
            stateResults.RemoveAt(i); stateResults.Insert(0, stateStart);

            var dispName = xBlock.GetAttribute("DisplayName") ?? xBlock.IdRef;
            var procName = contex.GetNameForNewProcess(dispName, true);
            var sherpaCall = DesignerItem.Create(contex.BlocksPalette, "ProcessContainer");
            sherpaCall.Content.DisplayName = xBlock.GetAttribute("DisplayName");
            sherpaCall.Content.Properties["DiagramName"].Value = "\"" + procName + "\"";
            ProcessConvertResult processResult = new ProcessConvertResult() {
                HeadItem = sherpaCall,
                ProcessName = procName,
                Root = sherpaRoot,

                Parent = contextCopy.ParentResult,
                SherpaFolder = sherpaFolder
            };
            // The root and every state are reparented to the process result, which is built only
            // after them.
            sherpaRoot.Parent = processResult;
            stateResults.ForEach(s => s.Parent = processResult);

            return processResult;
        }
    }
}
