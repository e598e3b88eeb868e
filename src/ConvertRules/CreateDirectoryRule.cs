/*
 * Turns a directory-creation block into a NewFolder designer item whose FolderName comes from the
 * block's Path. The path is read from an attribute or an in-argument and is written unchanged when
 * flagged as an expression, or quoted otherwise. The item is returned as the head of a result
 * under the parent result.
 */
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules;

internal class CreateDirectoryRule : Rule<CreateDirectoryRule>
{
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
        _checkIsRuleMatched(xBlock);

        var newXItem = DesignerItem.Create(contex.BlocksPalette, "NewFolder");

        const string pathName = "Path";
        var (pathStr, FolderName_IsCS) = RuleBase.getAttributeOrInArgumentOrNull(pathName, xBlock, contex, options.ParentResult);

        // If no Path is found, this rule does not set FolderName.
        if (pathStr != null)
        {
            newXItem.Content.Properties["FolderName"].Value = FolderName_IsCS ? pathStr : $"\"{pathStr}\"";
        }

        var result = new RuleConvertResult()
        {
            HeadItem = newXItem,
            Parent = options.ParentResult,
        };

        _setDisplayName(result, xBlock);

        return result;
    }
}
