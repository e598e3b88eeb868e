#nullable enable

using Helpers;
using SherpaCore.Models;
using UiPathCnv.Business.UiPath.Models;
using static UiPathCnv.Business.ConvertRules.RuleBase;

namespace UiPathCnv.Business.ConvertRules {
    /// <summary>Convert rule of the Excel Get Cell Color activity.</summary>
    internal class ExcelGetCellColorRule : Rule<ExcelGetCellColorRule> {
        /// <summary>Takes expression of a UiPath activity and creates a System Sherpa activity instance.</summary>
        /// <param name="xBlock">The UiPath activity representation.</param>
        /// <param name="contex">Current convert context.</param>
        /// <param name="options">Optional arguments of convertation.</param>
        /// <returns>The created System Sherpa activity instance.</returns>
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options) {
            _checkIsRuleMatched(xBlock);

            var element = DesignerItem.Create(contex.BlocksPalette, "GetExcelCellColor");

            // The workbook is taken from the nearest enclosing Excel scope in the parent chain, so
            // this rule depends on that scope having been converted first.
            var excelScope = ExcelApplicationScopeRule.SearchNearestOpenExcel(options.ParentResult);
            element.Content.Properties["ExcelWorkbookInstance"].Value = excelScope.Content.Properties["ExcelWorkbookInstance"].Value;

            // The sheet name is always quoted, so only a literal name is carried over and an
            // expression would become a string.
            var sheetName = xBlock.GetAttribute("SheetName");
            element.Content.Properties["Worksheet"].Value = $"\"{sheetName}\"";

            // An expression cell is converted and a literal cell is quoted.
            var (cell, isCellExpression) = _getAttributeValue("Cell", xBlock, contex, options.ParentResult);
            element.Content.Properties["Cell"].Value = isCellExpression ? cell : $"\"{cell}\"";

            // The output color variable is converted and assigned to BackColor without quotes,
            // since it is a reference.
            var backColor = xBlock.GetOutArgument("ExcelGetCellColor.Color", contex.LangReference).argumentValue;
            backColor = convertExpression(backColor, contex, options.ParentResult);
            element.Content.Properties["BackColor"].Value = backColor;

            var result = new RuleConvertResult {
                HeadItem = element,
                Parent = options.ParentResult
            };

            _setDisplayName(result, xBlock);

            return result;
        }
    }
}
