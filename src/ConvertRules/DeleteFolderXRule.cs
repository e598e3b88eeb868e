/*
 * Converts a delete-folder block into a RemoveItem designer item. Path is taken from the block's
 * attribute or in-argument and quoted unless flagged as an expression, and TypeItem is fixed to
 * Directory. The result is chained to the parent result.
 */
using UiPathCnv.Business.UiPath.Models;


namespace UiPathCnv.Business.ConvertRules;

internal class DeleteFolderXRule: Rule<DeleteFolderXRule>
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
        
        // Directory is the only value that sets this output apart from the RemoveItem built by the
        // file-delete rule.
        newXItem.Content.Properties["TypeItem"].Value = $"Directory";

        var result = new RuleConvertResult()
        {
            HeadItem = newXItem,
            Parent = options.ParentResult,
        };

        _setDisplayName(result, xBlock);

        return result;
    }
}
