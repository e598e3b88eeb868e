/*
 * Represents a flowchart step with no condition. It wraps one converted activity and borrows that
 * activity's head item, and it points to the following node through Next, which is set after
 * construction via the nested interface.
 */
using SherpaCore;
using SherpaCore.Models;
using System;

namespace UiPathCnv.Business.ConvertRules
{
    /// <summary>
    /// Flowchartの子で条件がないタイプのもの
    /// <para><see cref="Activity"/>: 変換結果</para><para><see cref="Next"/>: 次の子</para>
    /// </summary>
    record FlowStepResult : FlowChildResult
    {
        public interface IFriendToFlowchartRule
        {
            protected static void setNext(in FlowStepResult flowStep, in FlowChildResult value)
            {
                flowStep.Next = value;
            }
        }

        RuleConvertResult? activity = null;
        /// <summary>
        /// Flowchartの子の変換結果
        /// <para>一回以上の代入後, <i>getterは<b>Not</b> null</i><see cref="NullReferenceException"/></para>
        /// </summary>
        public RuleConvertResult Activity { get => activity!; init => activity = value; }



        FlowChildResult? next = null;
        /// <summary>
        /// Flowchartの次の子の変換結果
        /// <para>一回以上の代入後, <i>getterは<b>Not</b> null</i><see cref="NullReferenceException"/></para>
        /// </summary>
        public FlowChildResult Next { get => next!; private set => next = value; }

        internal override DesignerItem HeadItem => Activity.HeadItem;
        /// <summary>
        /// Walks only into the wrapped activity and does not follow Next, so a chain of steps is
        /// not traversed from any single step.
        /// </summary>
        internal override void VisitAll(Action<RuleConvertResult> action) => Activity.VisitAll(action);
    }
}
