/*
 * A transition to another state, identified by reference, wrapping the if result that guards it.
 */
using System;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    //現在のResult（if、sequence）の右に表示されているResultは親のResultの子になる独自仕様。
    //詳細はConvertObj.md
    record TransitionResult : RuleConvertResult
    {
        public TransitionResult(in string toStateReference, in IfConvertResult ifResult)
        {
            ToStateReference = toStateReference;
            IfResult = ifResult;
        }

        internal string ToStateReference { get; }
        internal IfConvertResult IfResult { get; }

        /// <summary>
        /// Both the head item and the visit delegate to the wrapped if result, so the transition
        /// itself is never passed to the action.
        /// </summary>
        internal override SherpaCore.Models.DesignerItem HeadItem => IfResult.HeadItem;
               

        internal override void VisitAll(Action<RuleConvertResult> action)
        {
            IfResult.VisitAll(action);
        }
    }
}
