/*
 * Converts a range-colouring block into a SetExcelRangeColor designer item bound to the workbook
 * of the Excel scope item found from the parent result. The sheet name and the bracket-unwrapped
 * Range are stored as quoted literals. The colour is read from an attribute, or from an
 * in-argument as a fallback, normalised through string helpers and converted by ColorHelper into
 * the BackColor value.
 */
using UiPathCnv.Business.UiPath.Models;
using Helpers;

namespace UiPathCnv.Business.ConvertRules;

internal class ExcelSetRangeColorRule : Rule<ExcelSetRangeColorRule>
{
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
        _checkIsRuleMatched(xBlock);

        var newXItem = DesignerItem.Create(contex.BlocksPalette, "SetExcelRangeColor");
        var excelApplicationScopeXItem = ExcelApplicationScopeRule.SearchNearestOpenExcel(options.ParentResult);
        newXItem.Content.Properties["ExcelWorkbookInstance"].Value = excelApplicationScopeXItem.Content.Properties["ExcelWorkbookInstance"].Value;

        var sheetName = xBlock.GetAttribute("SheetName");
        newXItem.Content.Properties["Worksheet"].Value = $"\"{sheetName}\"";

        var range = xBlock.GetAttribute("Range");
        // Square brackets are unwrapped before the value is quoted, so Range always holds a
        // literal and never an expression.
        range = range.UnwrapSqureBrakets().Item1;
        newXItem.Content.Properties["Range"].Value = $"\"{range}\"";

        var color = xBlock.GetAttribute("Color");
        if (color == null)
        {
            // Only when there is no Color attribute is the in-argument read, using LangValue.
            color = xBlock.GetInArgument("ExcelSetRangeColor.Color", contex.LangValue).Item1;
        }
        // The colour passes through bracket unwrapping and TrimStart with Color., and then
        // ColorNameToHex produces the value that is stored unquoted in BackColor.
        color = color.UnwrapSqureBrakets().Item1.TrimStart("Color.");
        color = ColorHelper.ColorNameToHex(color);

        newXItem.Content.Properties["BackColor"].Value = color;

        var result = new RuleConvertResult()
        {
            HeadItem = newXItem,
            Parent = options.ParentResult,
        };

        _setDisplayName(result, xBlock);

        return result;
    }
}
