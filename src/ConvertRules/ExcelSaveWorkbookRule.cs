/*
 * Converts a save-workbook block into a SaveExcelDocument designer item. Apart from the display
 * name, it reads nothing from the block: every property it fills is copied from the Excel scope
 * item returned for the parent result. The item heads a result under that parent.
 */
using UiPathCnv.Business.UiPath.Models;
using Helpers;

namespace UiPathCnv.Business.ConvertRules;

internal class ExcelSaveWorkbookRule : Rule<ExcelSaveWorkbookRule>
{
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
        _checkIsRuleMatched(xBlock);

        var newXItem = DesignerItem.Create(contex.BlocksPalette, "SaveExcelDocument");
        var excelApplicationScopeXItem = ExcelApplicationScopeRule.SearchNearestOpenExcel(options.ParentResult);

        // The workbook, the Excel instance and both passwords are all copied, so the save uses the
        // same document and passwords that the scope item carries. Any property added to the scope
        // item must be copied here too if the save needs it.
        newXItem.Content.Properties["ExcelWorkbookInstance"].Value = excelApplicationScopeXItem.Content.Properties["ExcelWorkbookInstance"].Value;
        newXItem.Content.Properties["ExcelInstance"].Value = excelApplicationScopeXItem.Content.Properties["ExcelInstance"].Value;
        newXItem.Content.Properties["ReadPassword"].Value = excelApplicationScopeXItem.Content.Properties["ReadPassword"].Value;
        newXItem.Content.Properties["WritePassword"].Value = excelApplicationScopeXItem.Content.Properties["WritePassword"].Value;

        var result = new RuleConvertResult()
        {
            HeadItem = newXItem,
            Parent = options.ParentResult,
        };

        _setDisplayName(result, xBlock);

        return result;
    }
}
