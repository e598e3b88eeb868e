/*
 * Converts a clear-table activity into a ClearRows designer item whose Table is the converted
 * table expression.
 */
using SherpaCore.Models;

using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules;

internal class ClearDataTableRule : Rule<ClearDataTableRule>
{
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
        _checkIsRuleMatched(xBlock);

        var item = DesignerItem.Create(contex.BlocksPalette, "ClearRows");

        string? tableRef = xBlock.GetAttribute("DataTable", true);
        // With no DataTable attribute, the table is read from the out argument of the same name.
        tableRef ??= xBlock.GetOutArgument("DataTable", contex.LangReference).argumentValue;

        var tableValue = convertExpression(tableRef, contex, options.ParentResult);

        // Table is written even when neither source gave a value.
        item.Content.Properties["Table"].Value = tableValue;


        var result = new RuleConvertResult
        {
            HeadItem = item,
            Parent = options.ParentResult,
        };

        _setDisplayName(result, xBlock);

        return result;
    }
}
