/*
 * Decides whether a container result should be moved into its own ProcessContainer, and builds the
 * wrapping record when it should. WrapByProcessIfNeed runs its tests, ending with
 * HasUnhandledContinueOrBreak, then names the new item and re-parents the moved result under it.
 * If any test fails, the container is returned unchanged.
 */
using SherpaCore;
using SherpaCore.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using UiPathCnv.Business.Sherpa;

namespace UiPathCnv.Business.ConvertRules
{
    /// <summary>
    /// ProcessContainerに変換した結果のクラス
    /// <para><see cref="ProcessName"/>: Process名: UiPathでは`Process`と`WORKFLOW_NAME`の違い</para><see cref="Root"/>: ProcessContainerが受け持つ変換結果
    /// </summary>
    record ProcessConvertResult : RuleConvertResult
    {
        string? processName = null;
        /// <summary>
        /// 変換したProcessContainerアクティビティが持つProcess名
        /// <para>super(base) constructorに依存するinitアクセサ. 一回以上の代入後, <i>getterは<b>Not</b> null</i><see cref="NullReferenceException"/></para>
        /// </summary>
        public string ProcessName { get => processName!; init => processName = value; }

        RuleConvertResult? root = null;

        /// <summary>
        /// ProcessContainerが受け持つの変換結果
        /// <para>super(base) constructorに依存するinitアクセサ. 一回以上の代入後, <i>getterは<b>Not</b> null</i><see cref="NullReferenceException"/></para>
        /// </summary>
        public RuleConvertResult Root { get => root!; init => root = value; }

        /// <summary>
        /// <see cref="WorkflowConvertResult"/>が格納している場合<c>True</c>
        /// </summary>
        public bool IsWorkflow => Root is WorkflowConvertResult;

        /// <summary>
        /// 大きなアクティビティのノード数がしきい値以上の場合にProcessConverResultをラップする。
        /// </summary>
        /// <param name="contex"></param>
        /// <param name="displayName"></param>
        /// <param name="result"></param>
        /// <param name="options"></param>
        /// <param name="ignoredNames"></param>
        /// <returns></returns>
        /// <remarks>
        /// <list type="bullet">
        /// <item>入れ子のときは入れない。</item>
        /// <item><see cref="ConvertSettings.IsProcessWrap"/>, <see cref="ConvertSettings.MinToDoActivitiesCount"/></item>
        /// </list>
        /// </remarks>
        public static RuleConvertResult WrapByProcessIfNeed(in ConvertContext contex, in string displayName, in ContainerConvertResult result, in OptionalContext options, in IEnumerable<string>? ignoredNames = null)
        {
            // Wrapping needs a parent result, a parent rule other than ExcelApplicationScopeRule,
            // a non-empty name not in ignoredNames, and at least MinToDoActivitiesCount children.
            // For example, with a threshold of 5, a container with 4 children is returned as is.
            if (options.ParentResult is not null && options.ParentRule is not ExcelApplicationScopeRule
                && result.Results.Count() >= contex.ConvertSettings.MinToDoActivitiesCount
                && !string.IsNullOrEmpty(displayName)
                && (ignoredNames == null || !ignoredNames.Contains(displayName))
                && !HasUnhandledContinueOrBreak(result))
            {
                var p = DesignerItem.Create(contex.BlocksPalette, "ProcessContainer");
                // The name is requested with isRenameForDuplicate set. The same name is then used
                // for the display name and, wrapped in double quotes, for the DiagramName property
                // value.
                var name = contex.GetNameForNewProcess(displayName, isRenameForDuplicate: true);
                p.Content.DisplayName = name;
                p.Content.Properties["DiagramName"].Value = $"\"{name}\"";

                //UI要素が1つの場合でもfor eachなどの <ui:TryCatch DisplayName="TryCatch: TryCatch"> は子要素が変わってしまう。結局一番浅い Sequence に、常設 Sequence で囲んでしまうほうが無難。

                var root = result.Results.Count() == 1 ? result.Results.First() : result;

                // The initializer reads result.Parent before the next line overwrites it, so the
                // new record takes the container's former parent.
                var r = new ProcessConvertResult()
                {
                    HeadItem = p,
                    ProcessName = name,
                    Root = root,
                    Parent = result.Parent,
                    SherpaFolder = options.SherpaFolder
                };
                // The chosen root and the original container now both point to the new record.
                // With exactly one child, that child becomes Root; with more, the container itself
                // does.
                root.Parent = result.Parent = r;
                return r;
            }
            return result;
        }

        /// <summary>
        /// トップレベルに配置すべき Continue や Break の親が存在しない場合は、処理有とみなす。
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public static bool HasUnhandledContinueOrBreak(in RuleConvertResult result)
        {
            var continuesOrbreaks = new List<RuleConvertResult>();
            result.VisitAll(r =>
            {
                if (r is ContinueConvertResult || r is BreakConvertResult)
                {
                    continuesOrbreaks.Add(r);
                }
            });
            var cutoffResult = result.Parent;

            foreach (var r in continuesOrbreaks)
            {
                // Each collected Continue or Break is searched upward from its parent. A loop maps
                // to true and any other result to false, and a null answer for any one of them
                // makes the method return true at once.
                var t = r.Parent.SearchParent(r =>
                  r switch
                  {
                      _ when r == cutoffResult => null,
                      LoopConvertResult => true,
                      ToDoConvertResult => null,
                      _ => false
                  }
                );
                if (t is null)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
