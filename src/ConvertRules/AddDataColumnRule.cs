/*
 * Converts an add-column activity into an AddColumn designer item. The activity's column name,
 * default value and target table go into the item's Name, DefaultValue and Table properties. The
 * item is wrapped in a result that keeps the caller's parent and gets a display name.
 */
using SherpaCore.Models;

using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules;

internal class AddDataColumnRule : Rule<AddDataColumnRule>
{
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
        _checkIsRuleMatched(xBlock);

        var item = DesignerItem.Create(contex.BlocksPalette, "AddColumn");

        (var value, var isNameReference) = getAttributeOrInArgumentOrNull("ColumnName", xBlock, contex, options.ParentResult);
        // Each of the three values is optional, and its property is written only when a value is
        // found. A reference is stored as is, while a literal is put in double quotes, so Total
        // becomes "Total".
        if (value is not null)
        {
            item.Content.Properties["Name"].Value = isNameReference
                ? value
                : '"' + value + '"';
        }

        (var defaultValue, var isDefaultValueReference) = getAttributeOrInArgumentOrNull("DefaultValue", xBlock, contex, options.ParentResult);
        if (defaultValue is not null)
        {
            item.Content.Properties["DefaultValue"].Value = isDefaultValueReference
                ? defaultValue
                : '"' + defaultValue + '"';
        }

        (var tableName, var isTableReference) = getAttributeOrInArgumentOrNull("DataTable", xBlock, contex, options.ParentResult);
        if (tableName is not null)
        {
            item.Content.Properties["Table"].Value = isTableReference
                ? tableName
                : '"' + tableName + '"';
        }


        var result = new RuleConvertResult
        {
            HeadItem = item,
            Parent = options.ParentResult,
        };
        _setDisplayName(result, xBlock);

        return result;
    }
}
