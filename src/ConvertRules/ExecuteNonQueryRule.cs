/*
 * Converts a non-query activity into a DatabaseExecuteQuery item. The shared helpers fill the
 * connection string, provider, existing connection and SQL, and the affected-record count's output
 * variable becomes Result.
 */
using UiPathCnv.Business.Sherpa;
using UiPathCnv.Business.UiPath.Models;

using SherpaCore.Models;

namespace UiPathCnv.Business.ConvertRules;

internal class ExecuteNonQueryRule : BaseDatabaseRule<ExecuteNonQueryRule>
{
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
        _checkIsRuleMatched(xBlock);

        var item = DesignerItem.Create(contex.BlocksPalette, "DatabaseExecuteQuery");
        // The three helpers write different properties, so their relative order does not change
        // the item.
        _setCommonProperties(item, xBlock, contex, options.ParentResult);
        _setExistingDbConnectionProperty(item, xBlock, contex, options.ParentResult);
        _setSqlProperty(item, xBlock, contex, options.ParentResult);

        // The output variable comes only from the ExecuteNonQuery.AffectedRecords out argument.
        var resultRef = xBlock.GetOutArgument("ExecuteNonQuery.AffectedRecords", contex.LangReference).argumentValue;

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
