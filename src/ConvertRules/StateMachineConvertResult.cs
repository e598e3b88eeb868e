/*
 * Holds the converted states of a state machine. It takes its head item from the first state and
 * hands the same action to each state's VisitAll.
 */
using SherpaCore;
using SherpaCore.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Helpers;

namespace UiPathCnv.Business.ConvertRules
{
    /// <summary>
    /// StateMachineの変換結果
    /// </summary>
    record StateMachineConvertResult : RuleConvertResult
    {
        readonly IEnumerable<StateConvertResult> states;

        public StateMachineConvertResult(in IEnumerable<StateConvertResult> states)
        {
            this.states = states;
        }

        internal IEnumerable<StateConvertResult> States => states;

        /// <summary>
        /// First throws on an empty sequence, so at least one state is needed before HeadItem is
        /// read.
        /// </summary>
        internal override DesignerItem HeadItem => States.First().HeadItem;

        internal override void VisitAll(Action<RuleConvertResult> action)
        {
            States.ForEachMe(s => s.VisitAll(action));
        }
    }
}
