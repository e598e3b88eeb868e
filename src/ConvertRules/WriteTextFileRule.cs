/*
 * Converts a write-text-file block into a FileWrite item, mapping FileName to FileName and Text to
 * Value. Each is read as an attribute or an InArgument. An expression is kept as given and a
 * literal is wrapped in double quotes.
 */
using System;
using Helpers;
using SherpaCore;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    /// <summary>
    /// Converter for write text file rule.
    /// </summary>
    internal class WriteTextFileRule : Rule<WriteTextFileRule>
    {
        /*
         <file:WriteTextFile DisplayName="Write Text File" FileName="[&quot;summaries\&quot; + Finances.Summary]" Text="[Finances.summary]" />
         */
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            this._checkIsRuleMatched(xBlock);

            // System.File.WriteText
            // Arguments:
            // FileName (argument or attribute) > Property FileName
            // Text (argument or attribute) > Property Value
            var designerParent = SherpaCore.Models.DesignerItem.Create(contex.BlocksPalette, "FileWrite");

            // FileName
            var (fileName, fileName_LangType) = getAttributeOrInArgumentOrNull("FileName", xBlock, contex, options.ParentResult);
            if (fileName != null)
            {
                // A null FileName leaves the property at the palette default.
                designerParent.Content.Properties["FileName"].Value = fileName_LangType ? fileName : $"\"{fileName}\"";
            }

            // Text
            var (text, text_LangType) = getAttributeOrInArgumentOrNull("Text", xBlock, contex, options.ParentResult);
            if (text != null)
            {
                // Text is treated the same way, so a literal Text="Done" gives "Done", while an
                // expression such as the sample's Finances.summary is kept as an expression.
                designerParent.Content.Properties["Value"].Value = text_LangType ? text : $"\"{text}\"";
            }

            var operationConvertResult = new RuleConvertResult()
            {
                HeadItem = designerParent,
                Parent = options.ParentResult
            };

            // The display name is applied once the result object exists, since the call takes the
            // result along with the source block.
            _setDisplayName(operationConvertResult, xBlock);
            return operationConvertResult;
        }
    }
}
