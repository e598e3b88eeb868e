/*
 * Converts a RemoveDataRow activity into a RemoveRow block. The row index comes from RowIndex and
 * the table from the converted DataTable argument.
 */
using SherpaCore;
using SherpaCore.Models;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    /**
     <ui:RemoveDataRow RowIndex="1" DataTable="[dtTable]" DisplayName="Remove DataRow" />
     * */
    class RemoveDataRowRule : Rule<RemoveDataRowRule>
    {
        protected override RuleConvertResult _convert(
            XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            _checkIsRuleMatched(xBlock);

            var result = new DesignerItem(contex.BlocksPalette, "RemoveRow");

            string s;

            //Input

            //RowIndex            
            s = getAttributeOrInArgumentOrNull("RowIndex", xBlock, contex, options.ParentResult).Item1;
            if (s != null)
            {                
                // The index is copied unquoted whatever the expression flag says, so RowIndex="1"
                // is written as 1.
                result.Content.Properties["Index"].Value = s;
            }

            //Input
            s = xBlock.GetOutArgument("DataTable", contex.LangReference).Item1;
            // The DataTable reference, such as [dtTable], is read through GetOutArgument,
            // converted and written to Table without any check.
            s = convertExpression(s, contex, options.ParentResult);
            result.Content.Properties["Table"].Value = s;

            var ru = new RuleConvertResult()
            {
                HeadItem = result,
                Parent = options.ParentResult
            };
            _setDisplayName(ru, xBlock);
            return ru;
        }

    }
}
