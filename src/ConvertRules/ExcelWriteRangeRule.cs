/*
 * Converts a write-range block into a SetExcelRange designer item bound to the workbook of the
 * Excel scope item found from the parent result. The sheet name and the unwrapped StartingCell are
 * stored as quoted literals. The DataTable, read from an attribute or else an in-argument, is
 * unwrapped and converted into an expression for Table. The item heads a result under the parent.
 */
using UiPathCnv.Business.UiPath.Models;
using Helpers;

namespace UiPathCnv.Business.ConvertRules;

internal class ExcelWriteRangeRule : Rule<ExcelWriteRangeRule>
{
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
        _checkIsRuleMatched(xBlock);

        var newXItem = DesignerItem.Create(contex.BlocksPalette, "SetExcelRange");
        var excelApplicationScopeXItem = ExcelApplicationScopeRule.SearchNearestOpenExcel(options.ParentResult);
        newXItem.Content.Properties["ExcelWorkbookInstance"].Value = excelApplicationScopeXItem.Content.Properties["ExcelWorkbookInstance"].Value;

        var sheetName = xBlock.GetAttribute("SheetName");
        newXItem.Content.Properties["Worksheet"].Value = $"\"{sheetName}\"";

        var startingCellStr = xBlock.GetAttribute("StartingCell");
        startingCellStr = startingCellStr.UnwrapSqureBrakets().Item1;
        // The starting cell goes into the Range property, quoted after its square brackets are
        // removed.
        newXItem.Content.Properties["Range"].Value = $"\"{startingCellStr}\"";

        // The DataTable attribute takes precedence; the in-argument is read with LangValue only
        // when the attribute is null.
        var tableName = xBlock.GetAttribute("DataTable")
            ?? xBlock.GetInArgument("ExcelWriteRange.DataTable", contex.LangValue).Item1;
        tableName = tableName.UnwrapSqureBrakets().Item1;

        // Unlike the sheet and range values, the table is converted as an expression and stored
        // without quotes.
        newXItem.Content.Properties["Table"].Value = RuleBase.convertExpression(tableName, contex, options.ParentResult);

        var result = new RuleConvertResult()
        {
            HeadItem = newXItem,
            Parent = options.ParentResult,
        };

        _setDisplayName(result, xBlock);
        return result;
    }


}
