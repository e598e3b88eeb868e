/*
 * Converts a read-cell block into a GetExcelCellValue designer item that is tied to the workbook
 * of the Excel scope item found from the parent result. The sheet name is always quoted, the Cell
 * value is stored as an expression or as a quoted literal, and the output variable is converted
 * into an expression and written to Result.
 */
using UiPathCnv.Business.UiPath.Models;
using Helpers;

namespace UiPathCnv.Business.ConvertRules;

internal class ExcelReadCellRule : Rule<ExcelReadCellRule>
{
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
        _checkIsRuleMatched(xBlock);

        var newXItem = DesignerItem.Create(contex.BlocksPalette, "GetExcelCellValue");
        // The workbook reference is copied from the scope item that SearchNearestOpenExcel returns
        // for the parent result, so that chain must already exist when this rule runs.
        var excelApplicationScopeXItem = ExcelApplicationScopeRule.SearchNearestOpenExcel(options.ParentResult);
        newXItem.Content.Properties["ExcelWorkbookInstance"].Value = excelApplicationScopeXItem.Content.Properties["ExcelWorkbookInstance"].Value;

        var sheetName = xBlock.GetAttribute("SheetName");
        // SheetName is quoted without any expression check; a missing attribute interpolates as
        // empty and gives "".
        newXItem.Content.Properties["Worksheet"].Value = $"\"{sheetName}\"";

        const string Range_Value_Name = "Cell";
        var (rangeStr, Range_IsCS) = _getAttributeValue(Range_Value_Name, xBlock, contex, options.ParentResult);
        // One constant names both the source value and the target property. Unlike the OrNull
        // lookups, this property is written unconditionally.
        newXItem.Content.Properties[Range_Value_Name].Value = Range_IsCS ? rangeStr : $"\"{rangeStr}\"";

        var resultVar = xBlock.GetOutArgument("ExcelReadCell.Result", contex.LangReference).Item1;
        // Result holds an output reference, so it is passed through convertExpression and stored
        // without quotes.
        resultVar = RuleBase.convertExpression(resultVar, contex, options.ParentResult);
        newXItem.Content.Properties["Result"].Value = resultVar;

        var result = new RuleConvertResult()
        {
            HeadItem = newXItem,
            Parent = options.ParentResult,
        };

        _setDisplayName(result, xBlock);

        return result;
    }


}
