/*
 * Handles UiPath "Owner.Variables" nodes by registering every nested Variable with the context
 * under the parent result, producing no designer item of its own.
 */
using Helpers;

using System.Text.RegularExpressions;

using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    /// <summary> Explaine: variables can be declared only after add some activity. You can't declare var in processes </summary>
    internal class VariblesRule : Rule<VariblesRule>
    {        
        /// <summary>
        /// Needs at least one character before ".Variables", so "Sequence.Variables" matches but a
        /// bare "Variables" or ".Variables" does not.
        /// </summary>
        static readonly Regex variablesRegex = new Regex(@"(.+)\.Variables$", RegexOptions.Compiled);

        public override bool IsMatch(XBlock xBlock) => IsRuleMatch( xBlock);
        public static bool IsRuleMatch(XBlock xBlock) => variablesRegex.IsMatch(xBlock.ActivityName);

        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            Should.True(() => variablesRegex.IsMatch(xBlock.ActivityName));
            Should.True(options.ParentResult != null);

            foreach (XBlock item in xBlock.FindAllInChildren("Variable"))
            { contex.AddUiPathVarible(in item, options.ParentResult); }

            return EmptyConvertResult.Instance;
        }
    }
}
