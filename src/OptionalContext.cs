/*
 * Immutable set of optional values a conversion step can pass on: parent result, parent rule and
 * target Sherpa folder.
 */
using static SherpaCore.Models.DiagramProperty;
using System.Runtime.CompilerServices;
using UiPathCnv.Business.ConvertRules;
using UiPathCnv.Business.Sherpa;

namespace UiPathCnv.Business
{
    internal record class OptionalContext
    {
        public RuleConvertResult ParentResult { get; init; }
        public RuleBase ParentRule { get; init; }
        public SherpaFolderInfo SherpaFolder { get; init; }
    }
}
