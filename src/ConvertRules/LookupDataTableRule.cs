/*
 * Converts a lookup activity into a FindRow item. The table, lookup value and column come from
 * attributes or in arguments, and the converted row-index output variable is written to
 * FindedIndex.
 */
using SherpaCore.Models;

using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules;

internal class LookupDataTableRule : Rule<LookupDataTableRule>
{
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
        _checkIsRuleMatched(xBlock);

        var item = DesignerItem.Create(contex.BlocksPalette, "FindRow");

        (var tableRef, _) = getAttributeOrInArgumentOrNull("DataTable", xBlock, contex, options.ParentResult);

        if (tableRef is not null)
        {
            // The table is stored as found, without quotes, even when it is a literal.
            item.Content.Properties["Table"].Value = tableRef;
        }

        (var valueRef, var isValueReference) = getAttributeOrInArgumentOrNull("LookupValue", xBlock, contex, options.ParentResult);

        if (valueRef is not null)
        {
            // A literal lookup value is quoted, so 42 becomes "42", while a reference passes
            // through.
            item.Content.Properties["Value"].Value = isValueReference
                ? valueRef
                : '"' + valueRef + '"';
        }

        (var colNameRef, var isColNameReference) = getAttributeOrInArgumentOrNull("LookupColumnName", xBlock, contex, options.ParentResult);

        if (colNameRef is not null)
        {
            item.Content.Properties["Col"].Value = isColNameReference
                ? colNameRef
                : '"' + colNameRef + '"';
        }

        // LookupColumnIndex is applied after LookupColumnName and without quotes, so with both
        // present Col ends up as the index. For example, name Id and index 0 give Col = 0.
        string? colIndexRef = getAttributeOrInArgumentOrNull("LookupColumnIndex", xBlock, contex, options.ParentResult).Expression;
        if (colIndexRef is not null)
        {
            item.Content.Properties["Col"].Value = colIndexRef;
        }

        var outputRef = xBlock.GetOutArgument("LookupDataTable.RowIndex", contex.LangReference).argumentValue;

        var resultValue = convertExpression(outputRef, contex, options.ParentResult);

        item.Content.Properties["FindedIndex"].Value = resultValue;


        var result = new RuleConvertResult
        {
            HeadItem = item,
            Parent = options.ParentResult,
        };

        _setDisplayName(result, xBlock);

        return result;
    }
}
