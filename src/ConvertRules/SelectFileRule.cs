/*
 * Converts an open-file-dialog block into an OpenFileDialog designer item. A usable Filter
 * attribute is copied as a quoted string. The selected-file out argument, converted to an
 * expression, becomes Result.
 */
using System;
using Helpers;
using SherpaCore;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    /// <summary>
    /// Converter for select file rule.
    /// </summary>
    internal class SelectFileRule : Rule<SelectFileRule>
    {
        /*
        <dlg:OpenFileDialog CheckFileExists="False" CheckPathExists="True" DereferenceLinks="True" DisplayName="Open File Dialog" Filter="{x:Null}" Multiselect="False" SelectedFile="[SelectFile.SelectedFile]" ShowHiddenItems="False" Title="{x:Null}">
            <dlg:OpenFileDialog.InitialDirectory>
                <InArgument x:TypeArguments="x:String">My Documents</InArgument>
            </dlg:OpenFileDialog.InitialDirectory>
        </dlg:OpenFileDialog>
         */
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            this._checkIsRuleMatched(xBlock);

            // System.OpenFileDialog
            var designerParent = SherpaCore.Models.DesignerItem.Create(contex.BlocksPalette, "OpenFileDialog");

            //Filter
            var filter = xBlock.GetAttribute("Filter");
            // A blank Filter or the XAML null marker "{x:Null}" leaves Filter unset, as in the
            // sample where Filter is {x:Null}.
            if (!string.IsNullOrWhiteSpace(filter) && filter != "{x:Null}")
            {
                designerParent.Content.Properties["Filter"].Value = $"\"{filter}\"";
            }

            // SelectedFile
            var selectedFileArg = xBlock.GetOutArgument("SelectFile.SelectedFile", contex.LangReference).Item1;
            // The out argument is looked up under the name SelectFile.SelectedFile with the
            // context's language reference. The first element of the returned tuple is passed
            // through convertExpression before it becomes Result.
            selectedFileArg = RuleBase.convertExpression(selectedFileArg, contex, options.ParentResult);
            designerParent.Content.Properties["Result"].Value = selectedFileArg;

            var operationConvertResult = new RuleConvertResult()
            {
                HeadItem = designerParent,
                Parent = options.ParentResult
            };

            _setDisplayName(operationConvertResult, xBlock);
            return operationConvertResult;
        }
    }
}
