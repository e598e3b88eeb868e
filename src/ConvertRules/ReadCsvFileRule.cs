/*
 * Converts a ReadCsvFile activity into a LoadCSVDataTable block. The path, delimiter and encoding
 * are mapped from the source, and the converted DataTable out-argument becomes the block's Table.
 */
using SherpaCore;
using SherpaCore.Models;
using UiPathCnv.Business.UiPath.Models;
using Helpers;

namespace UiPathCnv.Business.ConvertRules
{
    /** 
     <ui:ReadCsvFile 
        Delimitator="CommaDelimited" 
        FirstRowIsHeader="False" 
        FilePath="Files/Abc.xlsx" 
        DataTable="[dtDataTable]">
      <ui:ReadCsvFile.Encoding>
        <x:Null />
      </ui:ReadCsvFile.Encoding>
    </ui:ReadCsvFile>
    */
    class ReadCsvFileRule : Rule<ReadCsvFileRule>
    {
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            _checkIsRuleMatched(xBlock);

            var result = new DesignerItem(contex.BlocksPalette, "LoadCSVDataTable");

            string s;
            bool b;

            //Input
            
            //Filename 
            (s, b) = getAttributeOrInArgumentOrNull("FilePath", xBlock, contex, options.ParentResult);
            if (s != null)
            {
                // A literal path such as Files/Abc.xlsx is wrapped in quotes, while an expression
                // path is kept as written.
                result.Content.Properties["Path"].Value = b ? s : $"\"{s}\"";
            }

            //Delimitator Attribute
            if (!string.IsNullOrWhiteSpace(s = xBlock.GetAttribute("Delimitator")))
            {
                // A blank or missing Delimitator skips this step and leaves the property unset.
                // Otherwise the name, such as CommaDelimited, is resolved by
                // Helper.GetDelimeterByName and the result is quoted. s is passed by ref but is
                // reassigned before it is used again.
                var delim = Helper.GetDelimeterByName(ref s);
                result.Content.Properties["Delimiter"].Value = $"\"{delim}\"";
            }

            //Encoding
            if ((s = getAttributeOrInArgumentOrNull("Encoding", xBlock, contex, options.ParentResult).Item1) != null)
            {
                // Only UTF-8, ignoring case, maps to UTF8. Every other encoding name becomes ANSI.
                result.Content.Properties["Encoding"].Value = s.Equals("UTF-8", System.StringComparison.OrdinalIgnoreCase) ? "UTF8" : "ANSI";
            }

            //Output
            s = xBlock.GetOutArgument("ReadCsvFile.DataTable", contex.LangReference).Item1;            
            // The DataTable reference, such as [dtDataTable], is converted and written to Table
            // unconditionally.
            s = convertExpression(s, contex, options.ParentResult);
            result.Content.Properties["Table"].Value = s;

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
