/*
 * Represents a flowchart decision node. The converted condition supplies the node's head item, and
 * the True and False targets are linked after construction through the nested interface's static
 * setters. Visiting hands only the condition result to the action.
 */
using SherpaCore;
using SherpaCore.Models;
using System;

namespace UiPathCnv.Business.ConvertRules
{
    /// <summary>
    /// Flowchartの子で条件分岐するタイプのもの
    /// <para><see cref="IfResult"/>: 条件</para><para><see cref="True"/>: 条件がTrueの時の変換</para><para><see cref="False"/>: 条件がFlaseの時の変換</para>
    /// </summary>
    record FlowDecisionResult : FlowChildResult
    {
        /// <summary>
        /// Because it is nested, this interface can reach the private setters of True and False.
        /// Its protected static helpers let code built on it link branch targets, while the
        /// properties stay read-only to everything else.
        /// </summary>
        public interface IFriendToFlowchartRule
        {
            protected static void setTrue(in FlowDecisionResult flowDecision, in FlowChildResult value)
            {
                flowDecision.True = value;
            }
            protected static void setFalse(in FlowDecisionResult flowDecision, in FlowChildResult value)
            {
                flowDecision.False = value;
            }
        }
        IfConvertResult? @if;
        /// <summary>
        /// Flowchartの子の条件式の変換結果
        /// <para>一回以上の代入後, <i>getterは<b>Not</b> null</i><see cref="NullReferenceException"/></para>
        /// </summary>
        public IfConvertResult IfResult { get => @if!; init => @if = value; }


        FlowChildResult? @true = null;
        /// <summary>
        /// Flowchartの条件式がtrueの時の次の子の変換結果
        /// <para>一回以上の代入後, <i>getterは<b>Not</b> null</i><see cref="NullReferenceException"/></para>
        /// </summary>
        public FlowChildResult True { get => @true!; private set => @true = value; }

        FlowChildResult? @false = null;
        /// <summary>
        /// Flowchartの条件式がfalseの時の次の子の変換結果
        /// <para>一回以上の代入後, <i>getterは<b>Not</b> null</i><see cref="NullReferenceException"/></para>
        /// </summary>
        public FlowChildResult False { get => @false!; private set => @false = value; }

        //Flowchartの子に表示される唯一のチェックボックスIfのもの. これを使ってFlowchartTrueの(<see cref="True"/>か<see cref="False"/>)を<see cref="Connector"/>でつなげる. 
        internal override DesignerItem HeadItem => IfResult.HeadItem;

        /// <summary>
        /// The condition result is passed straight to the action instead of being walked, and
        /// neither True nor False is followed here.
        /// </summary>
        internal override void VisitAll(Action<RuleConvertResult> action) => action(IfResult);
    }
}
