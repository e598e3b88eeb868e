/*
 * Converts a filter activity into a SelectRows item with the source table, AsDataTable set to True
 * and the converted output table variable as Rows.
 */
using SherpaCore.Models;

using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules;

internal class FilterDataTableRule : Rule<FilterDataTableRule>
{
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
        _checkIsRuleMatched(xBlock);

        var item = DesignerItem.Create(contex.BlocksPalette, "SelectRows");

        (var tableRef, _) = getAttributeOrInArgumentOrNull("DataTable", xBlock, contex, options.ParentResult);

        if (tableRef is not null)
        {
            // The table expression is stored as found, with no quoting, whatever the discarded
            // reference flag said.
            item.Content.Properties["Table"].Value = tableRef;
        }

        // The filter conditions are not converted; this log message asks for them to be set by
        // hand.
        contex.AddMessageToLog(xBlock.IdRef + ": Property Filter value should be manually changed!");

        item.Content.Properties["AsDataTable"].Value = "True";

        var outputRef = xBlock.GetOutArgument("FilterDataTable.OutputDataTable", contex.LangReference).argumentValue;

        var resultValue = convertExpression(outputRef, contex, options.ParentResult);

        item.Content.Properties["Rows"].Value = resultValue;


        var result = new RuleConvertResult
        {
            HeadItem = item,
            Parent = options.ParentResult,
        };

        _setDisplayName(result, xBlock);

        return result;
    }
}
