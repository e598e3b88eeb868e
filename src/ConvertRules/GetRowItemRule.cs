/*
 * Converts a get-row-item activity into a GetCellValue item. Table and row come from the nearest
 * enclosing for-each-row result, and the column from ColumnName or ColumnIndex. The converted
 * output variable becomes Result.
 */
using SherpaCore.Models;

using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules;

internal class GetRowItemRule : Rule<GetRowItemRule>
{
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
        _checkIsRuleMatched(xBlock);

        var item = DesignerItem.Create(contex.BlocksPalette, "GetCellValue");

        // Without an enclosing for-each-row result, Table and Row stay unset.
        var parentForEachRow = options.ParentResult.SearchParent(p => p is ForEachRowConvertResult) as ForEachRowConvertResult;

        if (parentForEachRow is not null)
        {
            var forTable = parentForEachRow.HeadItem.Content.Properties["Table"].Value;
            var forRowIndex = parentForEachRow.HeadItem.Content.Properties["RowIndex"].Value;

            item.Content.Properties["Table"].Value = forTable;

            // The loop's Table and RowIndex values are copied unchanged into this item's Table and
            // Row.
            item.Content.Properties["Row"].Value = forRowIndex;
        }

        (var colIndexStr, var isIndexReference) = getAttributeOrInArgumentOrNull("ColumnName", xBlock, contex, options.ParentResult);
        if (colIndexStr is not null)
        {
            item.Content.Properties["Col"].Value = isIndexReference
                ? colIndexStr
                : '"' + colIndexStr + '"';
        }

        // ColumnIndex is written after ColumnName and unquoted, so it wins when both exist. For
        // example, ColumnName Amount with ColumnIndex 2 gives Col = 2.
        string? colIndex = getAttributeOrInArgumentOrNull("ColumnIndex", xBlock, contex, options.ParentResult).Expression;
        if (colIndex is not null)
        {
            item.Content.Properties["Col"].Value = colIndex;
        }

        var outputRef = xBlock.GetOutArgument("GetRowItem.Value", contex.LangReference).argumentValue;

        var resultValue = convertExpression(outputRef, contex, options.ParentResult);

        item.Content.Properties["Result"].Value = resultValue;


        var result = new RuleConvertResult
        {
            HeadItem = item,
            Parent = options.ParentResult,
        };

        _setDisplayName(result, xBlock);

        return result;
    }
}
