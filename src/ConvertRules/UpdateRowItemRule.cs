/*
 * Converts an UpdateRowItem activity into a SetCellValue block. Table and Row are not read from
 * the activity: they are copied from the nearest ForEachRowConvertResult found by walking up the
 * parent results. After that, the column and the converted value are filled from the activity
 * itself, and the display name is applied.
 */
using Helpers;
using SherpaCore;
using SherpaCore.Models;
using System;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    /**
    <ui:UpdateRowItem
        ColumnIndex="[i]"
        ColumnName="&quot;col1&quot;"
        DisplayName="Update Row Item"
        Value="[39d]" />
     * */

    class UpdateRowItemRule : Rule<UpdateRowItemRule>
    {
        protected override RuleConvertResult _convert(
            XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            //This is child of ForEachRowConvert with usually iterates   
            _checkIsRuleMatched(xBlock);
            
            DesignerItem result = new (contex.BlocksPalette, "SetCellValue");
            ForEachRowConvertResult forEach;
            string s;

            // SearchParent looks upward from the parent result. When no for-each-row ancestor
            // exists, Table and Row stay unset and the conversion still goes on.
            if ((forEach = options.ParentResult.SearchParent(x => x is ForEachRowConvertResult) as ForEachRowConvertResult) != null)
            {
                //Table=p_Row
                var s1 = forEach.HeadItem.Content.Properties["Table"].Value;
                //Row="Index"
                var s2 = forEach.HeadItem.Content.Properties["RowIndex"].Value;

                // The loop head's Table and RowIndex property values are reused verbatim, with no
                // conversion.
                result.Content.Properties["Table"].Value = s1;
                result.Content.Properties["Row"].Value = s2;

            }

            //ColumnName
            bool b;
            (s, b) = getAttributeOrInArgumentOrNull("ColumnName", xBlock, contex, options.ParentResult);
            if (s != null)
            {
                result.Content.Properties["Col"].Value = b ? s : $"\"{s}\"";
            }

            //ColumnIndex
            if ((s = getAttributeOrInArgumentOrNull("ColumnIndex", xBlock, contex, options.ParentResult).Item1) != null)
            {
                // ColumnIndex overwrites a Col already set from ColumnName, so when both are
                // given, as in the example, the index is the one kept.
                result.Content.Properties["Col"].Value = s;
            }

            // Value is read as an in-argument, for example [39d], and converted as an expression
            // without added quotes.
            s = xBlock.GetInArgument("UpdateRowItem.Value", contex.LangValue).Item1;            
            s = convertExpression(s, contex, options.ParentResult);
            result.Content.Properties["Value"].Value = s;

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
