/*
 * Converts a WriteCsvFile activity into a SaveCSVDataTable block. The path, delimiter, encoding
 * and source table are mapped from the activity, and no output property is set.
 */
using Helpers;
using SherpaCore;
using SherpaCore.Models;
using System.Text;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    /** 
     <ui:WriteCsvFile 
        Delimitator="CommaDelimited" 
        FilePath="[tempxFile]" 
        DataTable="[LoadData]" 
        IncludeHeaders="True" />
     */
    class WriteCsvFileRule : Rule<WriteCsvFileRule>
    {
        protected override RuleConvertResult _convert(
            XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            _checkIsRuleMatched(xBlock);

            var result = new DesignerItem(contex.BlocksPalette, "SaveCSVDataTable");

            string s;
            bool b;

            //Input

            //Filename 
            (s, b) = getAttributeOrInArgumentOrNull("FilePath", xBlock, contex, options.ParentResult);
            if (s != null)
            {
                // Literal paths get quotes, while expression paths such as [tempxFile] are kept as
                // written.
                result.Content.Properties["Path"].Value = b ? s : $"\"{s}\"";
            }

            //Delimitator Attribute
            if (!string.IsNullOrWhiteSpace(s = xBlock.GetAttribute("Delimitator")))
            {
                // A blank or missing Delimitator is skipped. Otherwise the name is resolved by
                // Helper.GetDelimeterByName and the result is quoted.
                var delim = Helper.GetDelimeterByName(ref s);
                result.Content.Properties["Delimiter"].Value = $"\"{delim}\"";
            }

            //Encoding
            if ((s = getAttributeOrInArgumentOrNull("Encoding", xBlock, contex, options.ParentResult).Item1) != null)
            {
                // Only UTF-8, ignoring case, becomes UTF8. Any other value falls to ANSI.
                result.Content.Properties["Encoding"].Value = s.Equals("UTF-8", System.StringComparison.OrdinalIgnoreCase) ? "UTF8" : "ANSI";
            }

            //DataTable            
            (s, b) = getAttributeOrInArgumentOrNull("DataTable", xBlock, contex, options.ParentResult);
            if (s != null)
            {
                // Unlike the Table inputs of the other data-table rules, a DataTable value that is
                // not flagged as an expression is quoted here.
                result.Content.Properties["Table"].Value = b ? s : $"\"{s}\"";
            }

            // No out-argument is read, so the result block carries no Result property value.
            var ru = new RuleConvertResult()
            {
                HeadItem = result,
                Parent = options.ParentResult
            };
            _setDisplayName(ru, xBlock);
            return ru;
        }

    }
}
