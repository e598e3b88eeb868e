/*
 * Converts a RemoveDataColumn activity into a RemoveColumn block. The column name or index is sent
 * to IndexOrName, and the converted DataTable argument is sent to Table.
 */
using SherpaCore;
using SherpaCore.Models;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    /**
    <ui:RemoveDataColumn DisplayName="Remove DataColumn" ColumnIndex="1" DataTable="[Table]" />
    */
    class RemoveDataColumnRule : Rule<RemoveDataColumnRule>
    {
        protected override RuleConvertResult _convert(
            XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            _checkIsRuleMatched(xBlock);

            var result = new DesignerItem(contex.BlocksPalette, "RemoveColumn");

            string s;
            bool b;

            //Input
           
            //ColumnName
            (s, b) = getAttributeOrInArgumentOrNull("ColumnName", xBlock, contex, options.ParentResult);
            if (s != null)
            {
                result.Content.Properties["IndexOrName"].Value = b ? s : $"\"{s}\"";
            }

            //ColumnIndex
            if ((s = getAttributeOrInArgumentOrNull("ColumnIndex", xBlock, contex, options.ParentResult).Item1) != null)
            {
                // ColumnIndex is read after ColumnName and overwrites IndexOrName, so an index
                // wins when both are given. The index is copied unquoted, whereas a literal name
                // is quoted.
                result.Content.Properties["IndexOrName"].Value = s;
            }

            //Input
            s = xBlock.GetOutArgument("DataTable", contex.LangReference).Item1;            
            // DataTable is read through GetOutArgument, for example [Table], and converted. Table
            // is then set unconditionally.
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
