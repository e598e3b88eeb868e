/*
 * Converts a write-cell block into a SetExcelCellValue designer item bound to the workbook of the
 * Excel scope item found from the parent result. The sheet is quoted and the cell is taken as an
 * expression or a literal. The text to write is taken first from the inner XML of a nested Text
 * argument. When that is missing, it falls back to the block's Text value. The item heads a result
 * under the parent.
 */
using UiPathCnv.Business.UiPath.Models;
using Helpers;

namespace UiPathCnv.Business.ConvertRules;

internal class ExcelWriteCellRule : Rule<ExcelWriteCellRule>
{
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
        _checkIsRuleMatched(xBlock);

        var newXItem = DesignerItem.Create(contex.BlocksPalette, "SetExcelCellValue");
        var excelApplicationScopeXItem = ExcelApplicationScopeRule.SearchNearestOpenExcel(options.ParentResult);
        newXItem.Content.Properties["ExcelWorkbookInstance"].Value = excelApplicationScopeXItem.Content.Properties["ExcelWorkbookInstance"].Value;

        var sheetName = xBlock.GetAttribute("SheetName");
        newXItem.Content.Properties["Worksheet"].Value = $"\"{sheetName}\"";

        const string Cell_Value_Name = "Cell";
        // Cell is used both as the source name and as the target property, and it is written
        // unconditionally.
        var (cellStr, Cell_IsCS) = _getAttributeValue(Cell_Value_Name, xBlock, contex, options.ParentResult);
        newXItem.Content.Properties[Cell_Value_Name].Value = Cell_IsCS ? cellStr : $"\"{cellStr}\"";

        // The null-conditional chain yields null when the Text child, its LangValue element or
        // that element's XML is missing, which sends the code to the attribute lookup below.
        string innerXml = xBlock.FindInChildren("ExcelWriteCell.Text")?.DeepFindInChildren(contex.LangValue)
            ?.Element?.InnerXml();

        string text;
        bool Text_IsCS;

        if (innerXml != null)
        {
            // The inner XML is HTML-decoded first, so a stored a &amp;&amp; b becomes a && b. It
            // is then converted as an expression and flagged so that it is never quoted.
            text = RuleBase.convertExpression(System.Web.HttpUtility.HtmlDecode(innerXml), contex, options.ParentResult);
            Text_IsCS = true;
        }
        else
        {
            const string Value_Text_Name = "Text";
            (text, Text_IsCS) = _getAttributeValue(Value_Text_Name, xBlock, contex, options.ParentResult);
        }

        // Value is always assigned, whichever branch supplied the text.
        newXItem.Content.Properties["Value"].Value = Text_IsCS ? text : $"\"{text}\"";
        
        var result = new RuleConvertResult()
        {
            HeadItem = newXItem,
            Parent = options.ParentResult,
        };

        _setDisplayName(result, xBlock);

        return result;

    }


}
