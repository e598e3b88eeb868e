/*
 * Represents a converted flowchart as a start node plus a sequence of node results. Its head item
 * comes from the start node, and visiting walks each node in Steps in order.
 */
using SherpaCore;
using SherpaCore.Models;
using System;
using System.Collections.Generic;

namespace UiPathCnv.Business.ConvertRules
{
    /// <summary>
    /// <para>Flowchart</para>
    /// <list type="table"><item>
    ///     <term><see cref="StartStep"/></term>
    ///     <description>Flowchartの起動ノードの変換結果.</description>
    /// </item><item>
    ///     <term><see cref="Steps"/></term>
    ///     <description>変換結果のリスト(IEnumerable)</description></item></list>
    /// </summary>
    record FlowchartResult : RuleConvertResult
    {
        /// <summary>
        /// Unlike Steps, StartStep has a public setter, so it can be assigned after the record is
        /// created. HeadItem reads through it, so it must be set before HeadItem is used.
        /// </summary>
        FlowChildResult? startStep = null;
        /// <summary>
        /// Flowchartの起動ノードの変換結果
        /// <para>一回以上の代入後, <i>getterは<b>Not</b> null</i>(<see cref="NullReferenceException"/>)</para>
        /// </summary>
        public FlowChildResult StartStep { get => startStep!; set => startStep = value; }


        IEnumerable<FlowChildResult>? flowchildren = null;
        /// <summary>
        /// トップレベルではないFlowchartのノードの変換結果リスト
        /// <para>一回以上の代入後, <i>getterは<b>Not</b> null</i>(<see cref="NullReferenceException"/>)</para>
        /// </summary>
        public IEnumerable<FlowChildResult> Steps { get => flowchildren!; init => flowchildren = value; }

        public FlowchartResult() : base() { }

        internal override DesignerItem HeadItem => StartStep.HeadItem;

        /// <summary>
        /// Neither StartStep nor the flowchart itself is passed to the action, and an empty Steps
        /// visits nothing.
        /// </summary>
        internal override void VisitAll(Action<RuleConvertResult> action)
        {
            foreach (var item in Steps)
            {
                item.VisitAll(action);
            }
        }
    }
}
