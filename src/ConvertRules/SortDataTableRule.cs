/*
 * Converts a SortDataTable activity. The sort column goes to IndexOrName, the input table to
 * Table, SortOrder to Direction, and the converted OutputDataTable reference to Result. The
 * display name is applied last.
 */
using Helpers;
using SherpaCore;
using SherpaCore.Models;
using System;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    /**
     <ui:SortDataTable 
      ColumnIndex="[1]" 
      DataTable="[p_DataRow("First Column")]" 
      DisplayName="Sort Data Table" 
      OutputDataTable="[myTableSorted]" 
      SortOrder="Ascending" />*/
    class SortDataTableRule : Rule<SortDataTableRule>
    {
        protected override RuleConvertResult _convert(
            XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            _checkIsRuleMatched(xBlock);

            var result = new DesignerItem(contex.BlocksPalette, "SortDataTable");
            string s;

            //Input
            
            //ColumnName
            bool b;
            (s, b) = getAttributeOrInArgumentOrNull("ColumnName", xBlock, contex, options.ParentResult);
            if (s != null)
            {
                // A literal column name is quoted, while an expression name is kept as written.
                result.Content.Properties["IndexOrName"].Value = b ? s : $"\"{s}\"";
            }

            //ColumnIndex
            if ((s = getAttributeOrInArgumentOrNull("ColumnIndex", xBlock, contex, options.ParentResult).Item1) != null)
            {
                // ColumnIndex is written after ColumnName, so an index given alongside a name
                // replaces it. The index is never quoted, as with ColumnIndex="[1]" in the
                // example.
                result.Content.Properties["IndexOrName"].Value = s;
            }

            //Input
            if ((s = getAttributeOrInArgumentOrNull("DataTable", xBlock, contex, options.ParentResult).Item1) != null)
            {
                // The table is copied without quotes even when it is not flagged as an expression.
                result.Content.Properties["Table"].Value = s;
            }

            //Order
            if (!string.IsNullOrWhiteSpace(s = xBlock.GetAttribute("SortOrder")))
            {
                // Descending, in any letter case, maps to DESC. Every other non-blank value,
                // including Ascending, maps to ASC. A blank or missing SortOrder leaves Direction
                // unset.
                result.Content.Properties["Direction"].Value = s.Equals("Descending", StringComparison.OrdinalIgnoreCase) ? "DESC" : "ASC";
            }

            //Output
            s = xBlock.GetOutArgument("SortDataTable.OutputDataTable", contex.LangReference).Item1;
            s = convertExpression(s, contex, options.ParentResult);
            result.Content.Properties["Result"].Value = s;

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
