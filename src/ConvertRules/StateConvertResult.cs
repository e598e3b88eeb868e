/*
 * Represents a converted state as a reference plus its outgoing transitions.
 */
using System;
using System.Collections.Generic;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    //状態は入れ子の遷移を持つので、次の遷移は親のResultのChildrenか
    //親のないstateのchildrenにくる。
    record StateConvertResult :
        ProcessConvertResult
    {
        public StateConvertResult(in string reference, in IEnumerable<TransitionResult> transitions)
        {
            Reference = reference;
            Transitions = transitions;
        }

        internal string Reference { get; }
        internal IEnumerable<TransitionResult> Transitions { get; }

        internal override void VisitAll(Action<RuleConvertResult> action)
        {
            action(this);
            // The state is passed to the action first, then each transition in order, so a state
            // always precedes everything reachable through its transitions.
            Transitions.ForEachMe(t => t.VisitAll(action));
        }
    }
}
