using System;
using Helpers;
using SherpaCore;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    /// <summary>
    /// Converter for Rename File rule.
    /// </summary>
    internal class RenameFileXRule : Rule<RenameFileXRule>
    {
        /*
        <ui:RenameFileX ContinueOnError="{x:Null}" DisplayName="Rename File" FilePath="[Save_File_Exact_Path]" KeepExtension="False" NewName="To Send NOW" Overwrite="False" />
        <ui:RenameFileX ContinueOnError="{x:Null}" DisplayName="Rename File" FilePath="myfile.txt" KeepExtension="False" NewName="myNewFileName" Overwrite="False" />
        <ui:RenameFileX ContinueOnError="{x:Null}" DisplayName="Rename File" FilePath="myfile.txt" KeepExtension="False" NewName="myNewFileName.mp3" Overwrite="False" />
        <ui:RenameFileX ContinueOnError="{x:Null}" DisplayName="Rename File 1" FilePath="myfile.txt" KeepExtension="False" NewName="myNewFileName.oldExtension" Overwrite="False" />
        <ui:RenameFileX ContinueOnError="{x:Null}" DisplayName="Rename File 2" FilePath="myfile.txt" KeepExtension="True" NewName="myNewFileName" Overwrite="False" />
         */
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            // Guards against a block that is not a RenameFileX element.
            this._checkIsRuleMatched(xBlock);

            // Rename / FileRename / FileMove
            // Arguments:
            //  FilePath (argument or attribute) > Property Path
            //  NewName (argument or attribute) > Property NewName
            //  KeepExtension (attribute) > Property NewExtension (true <> "."; false <> oldFileExtention)
            var designerParent = SherpaCore.Models.DesignerItem.Create(contex.BlocksPalette, "RenameItem");

            // The raw attribute is kept apart because the extension can only be read from a
            // literal path. For myfile.txt, GetExtension gives ".txt".
            var filePathOldStoreInFileExtension = xBlock.GetAttribute("FilePath");
            var filePathOldFileExtension = string.Empty;

            // FilePath
            var (filePath, filePath_LangType) = getAttributeOrInArgumentOrNull("FilePath", xBlock, contex, options.ParentResult);
            if (filePath != null)
            {
                designerParent.Content.Properties["Path"].Value = filePath_LangType ? filePath : $"\"{filePath}\"";
                // An expression path cannot be parsed for its extension, so the extension stays
                // empty and KeepExtension=True then yields "".
                filePathOldFileExtension = filePath_LangType ? string.Empty : System.IO.Path.GetExtension(filePathOldStoreInFileExtension ?? filePath);
            }

            // NewName
            var (newname, newname_LangType) = getAttributeOrInArgumentOrNull("NewName", xBlock, contex, options.ParentResult);
            if (newname != null)
            {
                designerParent.Content.Properties["NewName"].Value = newname_LangType ? newname : $"\"{newname}\"";
            }

            //KeepExtension
            designerParent.Content.Properties["NewExtension"].Value = "\".\"";
            var keepExtension = xBlock.GetAttribute("KeepExtension");
            // A missing or whitespace attribute keeps the "." default.
            if (!string.IsNullOrWhiteSpace(keepExtension))   // string (camelCase)
            {
                // Only "True", compared ignoring case, keeps the old extension. For myfile.txt
                // with NewName myNewFileName, the result is NewExtension ".txt".
                if (string.Equals(keepExtension, "True", StringComparison.OrdinalIgnoreCase))
                {
                    designerParent.Content.Properties["NewExtension"].Value = $"\"{filePathOldFileExtension}\"";
                }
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
