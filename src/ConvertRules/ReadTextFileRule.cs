/*
 * Converts a read-text-file block into a FileRead item. FileName becomes the item's FileName and
 * the Content out argument becomes its Result.
 */
using System;
using Helpers;
using SherpaCore;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    /// <summary>
    /// Converter for read text file rule.
    /// </summary>
    internal class ReadTextFileRule : Rule<ReadTextFileRule>
    {
        /*
         <file:ReadTextFile Content="[Finances.summary]" DisplayName="Read Text File" FileName="[&quot;summaries\&quot; + Finances.Summary]" />
         */
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            this._checkIsRuleMatched(xBlock);

            // System.File.ReadAllText
            // Arguments:
            // FileName (argument or attribute) > Property FileName
            // Content < out > Property Result

            var designerParent = SherpaCore.Models.DesignerItem.Create(contex.BlocksPalette, "FileRead");

            // FileName
            var (fileName, fileName_LangType) = getAttributeOrInArgumentOrNull("FileName", xBlock, contex, options.ParentResult);
            if (fileName != null)
            {
                // An expression FileName is kept as given, and a literal one is wrapped in double
                // quotes, so FileName="data.txt" becomes "data.txt" as a string literal. A missing
                // FileName leaves the property at the palette default.
                designerParent.Content.Properties["FileName"].Value = fileName_LangType ? fileName : $"\"{fileName}\"";
            }

            // Content
            var resultArg = xBlock.GetAttributeOrOutArgumentOrNull("Content", contex.LangReference).Item1;
            // The Content target, such as Finances.summary, goes through convertExpression so the
            // output variable is written in its converted form before it becomes Result.
            resultArg = RuleBase.convertExpression(resultArg, contex, options.ParentResult);
            designerParent.Content.Properties["Result"].Value = resultArg;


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
