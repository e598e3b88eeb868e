/*
 * Converts a delete-file block into a RemoveItem designer item. Its Path comes from the block's
 * Path value and is quoted unless flagged as an expression, and TypeItem is fixed to File. The
 * item heads a result under the parent result.
 */
using UiPathCnv.Business.UiPath.Models;


namespace UiPathCnv.Business.ConvertRules;

internal class DeleteFileXRule: Rule<DeleteFileXRule>
{
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
        _checkIsRuleMatched(xBlock);
        
        var newXItem = DesignerItem.Create(contex.BlocksPalette, "RemoveItem");

        const string pathName = "Path";
        var (pathStr, Path_IsCS) = RuleBase.getAttributeOrInArgumentOrNull(pathName, xBlock, contex, options.ParentResult);

        if (pathStr != null)
        {
            newXItem.Content.Properties["Path"].Value = Path_IsCS ? pathStr : $"\"{pathStr}\"";
        }
        
        // This constant is the only difference from the folder-delete rule, which builds the same
        // RemoveItem with Directory.
        newXItem.Content.Properties["TypeItem"].Value = $"File";

        var result = new RuleConvertResult()
        {
            HeadItem = newXItem,
            Parent = options.ParentResult,
        };

        _setDisplayName(result, xBlock);

        return result;
    }
}
