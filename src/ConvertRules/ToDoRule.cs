/*
 * Builds the fallback result for a UiPath activity that no dedicated rule converts. A leaf becomes
 * an "Unknown:" placeholder. A block with nested blocks becomes a collapse container, and its
 * children are converted by their own rules. If no child gives a result, the container is dropped
 * and the placeholder is used. Otherwise the container is titled from the annotation and may get a
 * stop item at the end.
 */
using SherpaCore.Models;
using System;
using System.Collections.Generic;
using System.Linq;

using UiPathCnv.Business.Sherpa;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    /// <summary> Rule result witch can be .TODO - UiPath.. action if cannot convert this XBlock to sherpa action or
    /// can be sequnce or other action witch convert this XBlock. </summary>
    internal class ToDoRule : Rule<ToDoRule>
    {
        /// <summary>
        /// Names of children that the loop skips, because they are argument or value wrappers that
        /// are not converted on their own.
        /// </summary>
        private static readonly IEnumerable<string> ignoredActivities = new HashSet<string>
        {
            //  не конвертируется отдельно
            "OutArgument",
            "InArgument",
            //values that are handling without rules. Only UiPath.Activity.
            "CSharpReference",
            "CSharpValue",
            "VisualBasicValue",
            "VisualBasicReference"
        };


        public static readonly ToDoRule Instance = new ToDoRule();

        /// <summary> Unconverted_UiPath_Activity </summary>
        public override string Name { get; } = $"Unconverted_{nameof(UiPath)}_Activity";

        public override bool IsMatch(XBlock xBlock)
        {
            // Always false, so rule matching never selects this rule; it must be invoked directly.
            return false;
        }
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            // With no nested block there is nothing to convert inside: a block gets an Unconverted
            // placeholder, and a non-block gives the empty result.
            if (xBlock.DeepFindInChildren((x) => x.IsBlock) == null)
            {
                ref readonly OptionalContext o = ref options;
                string preix = "Unknown:";
                const ConvertStatusEm convertStatus = ConvertStatusEm.Unconverted;
                return xBlock.IsBlock ? ToDoConvertResult.Create( in xBlock , in contex , in o , in preix , convertStatus) : EmptyConvertResult.Instance;
            }

            ToDoConvertResult res = new ToDoConvertResult(in xBlock)
            {
                HeadItem = DesignerItem.Create(contex.BlocksPalette, "CollapseContainer"),
                SherpaFolder = options.SherpaFolder
            };

            res.Parent = options.ParentResult;

            // The declaration block this returns is excluded from the loop below, so it is not
            // converted again as an ordinary child.
            XBlock xVaribles = _convertVariblesDeclaration(xBlock, contex, res);
            foreach (XBlock child in xBlock.Children.Where((x) => x != xVaribles && !ignoredActivities.Contains(x.ActivityName)))
            {
                IConvertRule rule = FindRule(child);
                // The with expression gives each child a copy of the options with this container
                // as parent, leaving the caller's options unchanged.
                RuleConvertResult childConvertResult = rule.Convert(child, contex, options with { ParentResult = res, ParentRule = this });
                if (!(childConvertResult is EmptyConvertResult))
                { res.AddResult(childConvertResult); }
            }

            //add messagebox unconverted if no children rule match
            if (res.Results.Count() == 0)
            {
                // Every child was skipped or gave an empty result, so the empty container is
                // discarded in favour of the same placeholder.
                ref readonly OptionalContext o = ref options;
                string preix = "Unknown:";
                const ConvertStatusEm convertStatus = ConvertStatusEm.Unconverted;
                return xBlock.IsBlock ? ToDoConvertResult.Create(in xBlock, in contex, in o, in preix, convertStatus):  EmptyConvertResult.Instance;
            }

            string text = xBlock.GetAnnotation(null);            

            // With annotation "Login" and IdRef "Seq_1" the title is "Unknown: Login: Seq_1"; a
            // blank annotation gives "Unknown: Seq_1", and a non-block uses its activity name.
            res.HeadItem.Content.DisplayName = "Unknown: " + 
                (string.IsNullOrWhiteSpace(text) ? "" : text+ ": ") + (xBlock.IsBlock ? xBlock.IdRef : xBlock.ActivityName);

            res.HeadItem.Content.IsCollapsedBlock = contex.ConvertSettings.IsCollapsedToDoContainers;

            if (contex.ConvertSettings.IsAddStopForToDoContainers)
            { res.AddResult(new RuleConvertResult() { HeadItem= DesignerItem.Create(contex.BlocksPalette, "ReturnOrStop"), Parent= res, SherpaFolder= res.SherpaFolder }); }

            return res;
        }
    }
}
