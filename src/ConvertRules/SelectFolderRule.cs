/*
 * Converts a folder-browser block into a FolderBrowserDialog designer item whose Result holds the
 * converted selected-folder target. The item is linked to the parent result and given the block's
 * display name.
 */
using System;
using Helpers;
using SherpaCore;
using SherpaCore.Models;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    /// <summary>
    /// Converter for select folder rule.
    /// </summary>
    internal class SelectFolderRule : Rule<SelectFolderRule>
    {
        /*
        <dlg:FolderBrowserDialog DisplayName="Folder Browser Dialog" SelectedFolder="[selPath1]">
            <dlg:FolderBrowserDialog.InitialFolder>
                <InArgument x:TypeArguments="x:String" />
            </dlg:FolderBrowserDialog.InitialFolder>
            <dlg:FolderBrowserDialog.Message>
                <InArgument x:TypeArguments="x:String">Select Folder for Secure Mailbox</InArgument>       <InArgument x:TypeArguments="x:String" Expression="[credentialsData("Path").ToString]">[credentialsData("Path").ToString]</InArgument>
            </dlg:FolderBrowserDialog.Message>
        </dlg:FolderBrowserDialog>
         */
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            // The match check runs first, before any designer item is created for the block.
            this._checkIsRuleMatched(xBlock);

            // FolderBrowserDialog
            var designerParent = SherpaCore.Models.DesignerItem.Create(contex.BlocksPalette, "FolderBrowserDialog");

            // SelectedFolder
            var selectedFolderArg = xBlock.GetOutArgument("SelectFolder.SelectedFolder", contex.LangReference).Item1;
            // The out argument is looked up as SelectFolder.SelectedFolder using the context's
            // language reference. Only the first tuple element is kept, and convertExpression then
            // rewrites it in the parent result's context.
            selectedFolderArg = RuleBase.convertExpression(selectedFolderArg, contex, options.ParentResult);
            designerParent.Content.Properties["Result"].Value = selectedFolderArg;

            // Parent ties the item to the enclosing converted result.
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
