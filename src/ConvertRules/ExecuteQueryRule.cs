/*
 * Converts a query activity into a DatabaseSelectQuery item. It is filled through the same shared
 * helpers as the non-query rule, and the output table variable becomes Result.
 */
using UiPathCnv.Business.Sherpa;
using UiPathCnv.Business.UiPath.Models;

using SherpaCore.Models;

namespace UiPathCnv.Business.ConvertRules;

internal class ExecuteQueryRule : BaseDatabaseRule<ExecuteQueryRule>
{
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
        _checkIsRuleMatched(xBlock);

        var item = DesignerItem.Create(contex.BlocksPalette, "DatabaseSelectQuery");
        _setCommonProperties(item, xBlock, contex, options.ParentResult);
        _setExistingDbConnectionProperty(item, xBlock, contex, options.ParentResult);
        _setSqlProperty(item, xBlock, contex, options.ParentResult);

        // Only the ExecuteQuery.DataTable out argument supplies the result target. Result is
        // written from whatever this lookup returns, with no null check.
        var resultRef = xBlock.GetOutArgument("ExecuteQuery.DataTable", contex.LangReference).argumentValue;

        var resultValue = convertExpression(resultRef, contex, options.ParentResult);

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
