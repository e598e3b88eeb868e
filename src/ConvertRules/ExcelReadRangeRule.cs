/*
 * Converts a read-range block into a GetExcelRange designer item bound to the workbook of the
 * Excel scope item found from the parent result. The sheet name is always quoted. Range is read
 * from an attribute or an in-argument, and the target DataTable from an attribute or an
 * out-argument. Each is stored as an expression or as a quoted literal and is skipped when absent.
 * The item heads a result under the parent result.
 */
using UiPathCnv.Business.UiPath.Models;
using Helpers;

namespace UiPathCnv.Business.ConvertRules;

internal class ExcelReadRangeRule : Rule<ExcelReadRangeRule>
{
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
        _checkIsRuleMatched(xBlock);

        var newXItem = DesignerItem.Create(contex.BlocksPalette, "GetExcelRange");
        var excelApplicationScopeXItem = ExcelApplicationScopeRule.SearchNearestOpenExcel(options.ParentResult);
        // The workbook reference is copied from the scope item returned for the parent result, so
        // reads use the workbook that the scope item holds.
        newXItem.Content.Properties["ExcelWorkbookInstance"].Value = excelApplicationScopeXItem.Content.Properties["ExcelWorkbookInstance"].Value;

        var sheetName = xBlock.GetAttribute("SheetName");
        // A missing SheetName interpolates as empty and yields "".
        newXItem.Content.Properties["Worksheet"].Value = $"\"{sheetName}\"";

        const string RangeName = "Range";
        var (rangeStr, Range_IsCS) = RuleBase.getAttributeOrInArgumentOrNull(RangeName, xBlock, contex, options.ParentResult);

        if (rangeStr != null)
        {
            newXItem.Content.Properties["Range"].Value = Range_IsCS ? rangeStr : $"\"{rangeStr}\"";
        }

        const string DataTableName = "DataTable";
        // The DataTable is looked up as an out-argument rather than an in-argument, since it fills
        // Result. A false flag quotes it, and a null leaves Result unset.
        var (dataTableVar, isCs) = RuleBase.getAttributeOrOutArgumentOrNull(DataTableName, xBlock, contex, options.ParentResult);

        if (dataTableVar != null)
        {
            newXItem.Content.Properties["Result"].Value = isCs ? dataTableVar : $"\"{dataTableVar}\"";
        }

        // AddHeaders is True unless the step says otherwise, so the first row holds the headers.
        newXItem.Content.Properties["HasHeaders"].Value = xBlock.GetAttribute("AddHeaders") ?? "True";
        var result = new RuleConvertResult()
        {
            HeadItem = newXItem,
            Parent = options.ParentResult,
        };

        // The display name is applied once the result, including HasHeaders, is complete.
        _setDisplayName(result, xBlock);

        return result;
    }


}
