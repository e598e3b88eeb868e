/*
 * Converts a RemoveDuplicateRows activity into a DistinctDataTable block. The DataTable input
 * feeds Table, the converted OutputDataTable reference feeds Result, and DistinctRows is fixed to
 * True.
 */
using SherpaCore;
using SherpaCore.Models;
using Helpers;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    /**
     <ui:RemoveDuplicateRows DisplayName="Remove Duplicate Rows" 
        OutputDataTable="[dt1]" DataTable="[dt2]" />
     * */
    class RemoveDuplicateRowsRule : Rule<RemoveDuplicateRowsRule>
    {
        protected override RuleConvertResult _convert(
            XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            _checkIsRuleMatched(xBlock);

            var result = new DesignerItem(contex.BlocksPalette, "DistinctDataTable");

            string s;

            //Input
            s = getAttributeOrInArgumentOrNull("DataTable", xBlock, contex, options.ParentResult).Item1;
            if (s != null)
            {
                // Table is copied unquoted whatever the expression flag says, and it is left unset
                // when no DataTable is found.
                result.Content.Properties["Table"].Value = s;
            }


            //output
            s = xBlock.GetOutArgument("RemoveDuplicateRows.OutputDataTable", contex.LangReference).Item1;
            s = convertExpression(s, contex, options.ParentResult);
            result.Content.Properties["Result"].Value = s;

            // DistinctRows has no source attribute. It is set to True on every conversion,
            // whatever the activity contains.
            result.Content.Properties["DistinctRows"].Value = "True";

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
