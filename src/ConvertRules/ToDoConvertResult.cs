using Helpers;
using SherpaCore;
using SherpaCore.Models;
using System;
using System.Xml.XPath;
using UiPathCnv.Business.Sherpa;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    /// <summary>
    /// ToDoアクティビティに変換した結果のクラス
    /// <see cref="HeadItem"/>: ToDoのアイテム
    /// <see cref="XBlock"/>: 元になったXMLのブロック
    /// <see cref="Results"/>: 子の変換結果
    /// </summary>
    record ToDoConvertResult : ContainerConvertResult
    {
        private readonly XBlock? xBlock;

        public static ToDoConvertResult Create(in XBlock xBlock, in ConvertContext contex, in OptionalContext options, in string prefixTag = "", in ConvertStatusEm status = ConvertStatusEm.Unconverted)
        {
            var p = DesignerItem.Create(contex.BlocksPalette, "ToDoBlock");
            var name = xBlock.GetAnnotation();

            // The label starts with the prefix tag and a newline when a tag is given. It then
            // holds either the element's outer XML, or an optional "annotation: " part followed by
            // the IdRef for a block or the activity name otherwise. For example, annotation Check
            // on a non-block Assign gives "Check: Assign".
            p.Content.DisplayName = $"{((prefixTag == "") ? "" : prefixTag + Environment.NewLine)}" +
                (contex.ConvertSettings.IsOuterXmlAsToDoName ? xBlock.Element.OuterXml() : $"{(string.IsNullOrWhiteSpace(name) ? "" : name + ": ")}{(xBlock.IsBlock ? xBlock.IdRef : xBlock.ActivityName)}");
            // The object initializer runs after the constructor, so its Status replaces the
            // constructor's Unconverted with the caller's value.
            return new ToDoConvertResult(xBlock) { HeadItem = p, Parent = options.ParentResult!, IdRef = xBlock.IdRef, SherpaFolder = options.SherpaFolder, Status = status };
        }
        public static ToDoConvertResult CreateWhenConvertException(in XBlock xBlock, in ConvertContext contex, in RuleConvertResult parentResult, in string errorMessage)
        {
            var p = DesignerItem.Create(contex.BlocksPalette, "ToDoBlock");
            // The error message always comes first; the outer XML is added after a colon and a
            // newline only when the setting asks for it.
            p.Content.DisplayName = errorMessage +
                (contex.ConvertSettings.IsOuterXmlAsToDoName ? $":{Environment.NewLine}{xBlock.Element.OuterXml()}" : "");
            // No SherpaFolder is set here, and Status keeps the constructor's Unconverted.
            return new ToDoConvertResult(xBlock) { HeadItem = p, Parent = parentResult!, IdRef = xBlock.IdRef };
        }
        internal XBlock? XBlock
        {
            get => xBlock;
        }
        /// <summary>
        /// 変換したユニークなIDを持つ<see cref="SherpaCore"/>のデザイナアイテム[NotNull]
        /// <para>プロパティを追加したりネストしていく際には必ず変数に保持して、<see cref="DesignerItem.AddProperty(string, string)"/>のようにプロパティ変更すること</para>
        /// </summary>
        /// <returns><see cref="SherpaCore"/>のデザイナアイテム</returns>
        readonly DesignerItem? headItem = null;

        /// <summary>
        /// UiPathの<c>ToDoBlock</c>クラス。
        /// <para>条件に当てはまらないものはUiPathに戻して編集させる($ToDo)。<c>xBlock</c>をもとに$ToDoしたことがラベル付けされる</para>
        /// </summary>
        /// <param name="xBlock"></param>
        public ToDoConvertResult(in XBlock xBlock)
        {
            Status = ConvertStatusEm.Unconverted;
            this.xBlock = xBlock;
        }

        /// <summary> UiPath<see cref="ConvertRule"/>ルールが変換した結果の主アイテム[Nullable] </summary>
        internal override DesignerItem? HeadItem { get => headItem; init => headItem = value; }
        internal override void VisitAll(Action<RuleConvertResult> action)
        {
            action(this);
            _Results.ForEach(r => r.VisitAll(action));
        }
    }
}
