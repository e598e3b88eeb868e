/*
 * Converts a MergeDataTable activity: Source becomes the block's Table input, and the converted
 * Destination out-argument fills both MergedTable and Result.
 */
using Helpers;
using SherpaCore;
using SherpaCore.Models;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    /**
      <ui:MergeDataTable DisplayName="Merge Data Table" 
        Destination="[dt1]" Source="[dt2]" />
     * */
    class MergeDataTableRule : Rule<MergeDataTableRule>
    {
        protected override RuleConvertResult _convert(
            XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            _checkIsRuleMatched(xBlock);

            var result = new DesignerItem(contex.BlocksPalette, "MergeDataTable");

            string s;

            //Input
            s = getAttributeOrInArgumentOrNull("MergeDataTable.Source", xBlock, contex, options.ParentResult).Item1;
            if (s != null)
            {
                // Source is copied without quoting whatever the expression flag says, so a
                // reference such as [dt2] is passed on as returned.
                result.Content.Properties["Table"].Value = s;
            }

            //Output
            s = convertExpression(xBlock.GetOutArgument("MergeDataTable.Destination", contex.LangReference).Item1, contex,  options.ParentResult);
            result.Content.Properties["MergedTable"].Value = s;
            result.Content.Properties["Result"].Value = s;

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
