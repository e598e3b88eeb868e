/*
 * Converts a rename-folder block into a RenameItem designer item, mapping FolderPath to Path and
 * NewName to NewName. Each value is read as an attribute or an InArgument. An expression is kept
 * as given and a literal is quoted. Unlike the file rename rule, this rule sets no NewExtension
 * value.
 */
using System;
using Helpers;
using SherpaCore;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    /// <summary>
    /// Converter for Rename Folder rule.
    /// </summary>
    internal class RenameFolderXRule : Rule<RenameFolderXRule>
    {
        /*
        <ui:RenameFolderX ContinueOnError="{x:Null}" DisplayName="Rename Folder" FolderPath="C:\Data\InputDataExcel" NewName="InputData" />
         */
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            this._checkIsRuleMatched(xBlock);

            //Rename / FileRename / FileMove
            //Arguments:
            //FolderPath(argument or attribute) > Property Path
			//NewName(argument or attribute) > Property NewName

            var designerParent = SherpaCore.Models.DesignerItem.Create(contex.BlocksPalette, "RenameItem");

            // FolderPath
            var (folderPath, folderPath_LangType) = getAttributeOrInArgumentOrNull("FolderPath", xBlock, contex, options.ParentResult);
            if (folderPath != null)
            {
                // For FolderPath="C:\Data\InputDataExcel" the literal becomes
                // "C:\Data\InputDataExcel" in quotes, with its backslashes as they are. A null
                // value leaves Path at its default.
                designerParent.Content.Properties["Path"].Value = folderPath_LangType ? folderPath : $"\"{folderPath}\"";
            }

            // NewName
            var (newname, newname_LangType) = getAttributeOrInArgumentOrNull("NewName", xBlock, contex, options.ParentResult);
            if (newname != null)
            {
                // NewName is handled the same way, so NewName="InputData" gives "InputData" as a
                // string literal.
                designerParent.Content.Properties["NewName"].Value = newname_LangType ? newname : $"\"{newname}\"";
            }

            // convert result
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
