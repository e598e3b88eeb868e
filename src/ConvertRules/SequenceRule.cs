/*
 * Turns a UiPath sequence into a container holding the converted results of its child blocks, each
 * converted by the rule found for it with the container as parent. Empty sequences are logged and
 * dropped. A non-empty one is returned directly under an invoked workflow file and is otherwise
 * passed to the process wrapper.
 */
namespace UiPathCnv.Business.ConvertRules
{
    using Helpers;
    using SherpaCore;
    using SherpaCore.Models;
    using System.Collections.Generic;
    using System.Linq;
    using UiPath = UiPath;

    internal class SequenceRule : Rule<SequenceRule>
    {
        /// <summary>
        /// Annotations matching these names are not appended to the empty-sequence log message.
        /// </summary>
        public static readonly IEnumerable<string> IgnoredNames = new HashSet<string> { "Body", "Do", "Тело" };

        protected override RuleConvertResult _convert(UiPath.Models.XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            _checkIsRuleMatched(in xBlock);
            
            var displayName = xBlock.GetAttribute("DisplayName");
            var Children = xBlock.Children;
            // An unnamed sequence with one child under an existing parent adds no level: the
            // child's own result is returned, converted with unchanged options.
            if (Children.Count() == 1 && options.ParentResult != null
                && string.IsNullOrEmpty(displayName))
            {
                var FArule = RuleBase.FindRule(Children.First());
                return FArule.Convert(Children.First(), contex, in options);
            }

            var seqContainer = new SequenceConvertResult()
            {
                Parent = options.ParentResult,
                IdRef = xBlock.IdRef,
                SherpaFolder = options.SherpaFolder
            };

            // The variables block is converted separately and skipped by the loop below.
            var xVaribles = _convertVariblesDeclaration(xBlock, contex, seqContainer);
            foreach (var xChild in Children.Where(x => x != xVaribles))
            {
                var rule = RuleBase.FindRule(xChild);
                var elemRes = rule.Convert(xChild, contex, options with { ParentResult = seqContainer, ParentRule = this });
                if (elemRes is EmptyConvertResult)
                {
                    continue;
                }

                seqContainer.AddResult(in elemRes);
            }

            // An empty sequence is logged by IdRef, with its annotation in parentheses unless that
            // is an ignored name, and converts to nothing.
            if (seqContainer.Results.Count() == 0)
            {
                var annotation = xBlock.GetAnnotation();
                contex.AddMessageToLog("Empty UIPath Sequence: " + xBlock.IdRef +
                    (IgnoredNames.Contains(annotation) ? "" : $" ({annotation})") + ".");
                return EmptyConvertResult.Instance;
            }

            // Under an invoked workflow file the container is returned without the process
            // wrapper.
            if (options.ParentRule is InvokeWorkflowFileRule)
            {
                return seqContainer;
            }

            return ProcessConvertResult.WrapByProcessIfNeed(in contex, in displayName, seqContainer, in options, in IgnoredNames);
        }
    }
}
