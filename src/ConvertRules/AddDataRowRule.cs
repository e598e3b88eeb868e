/*
 * Converts an add-row activity into an AddRow designer item whose Table and Values come from the
 * activity's DataTable and ArrayRow.
 */
using SherpaCore.Models;

using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules;

internal class AddDataRowRule : Rule<AddDataRowRule>
{
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
        _checkIsRuleMatched(xBlock);

        var item = DesignerItem.Create(contex.BlocksPalette, "AddRow");

        (var value, var isReference) = getAttributeOrOutArgumentOrNull("DataTable", xBlock, contex, options.ParentResult);

        // The table is looked up as an attribute or out argument, while ArrayRow below is read as
        // an attribute or in argument.
        if (value is not null)
        {
            item.Content.Properties["Table"].Value = isReference
                ? value
                : '"' + value + '"';
        }

        (var values, var isValuesReference) = getAttributeOrInArgumentOrNull("ArrayRow", xBlock, contex, options.ParentResult);

        // As with the table, a literal row value is quoted and a reference is kept unchanged.
        if (values is not null)
        {
            item.Content.Properties["Values"].Value = isValuesReference
                ? values
                : '"' + values + '"';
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
