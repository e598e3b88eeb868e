/*
 * Builds a NewTextFile designer item from a file-creation block, filling Path from the block's
 * Path and FileName from its Name. Each value comes from an attribute or an in-argument and is
 * stored unchanged when flagged as an expression, or quoted otherwise. The item heads a result
 * attached to the parent result.
 */
using UiPathCnv.Business.UiPath.Models;


namespace UiPathCnv.Business.ConvertRules;

internal class CreateFileRule : Rule<CreateFileRule>
{
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
        _checkIsRuleMatched(xBlock);

        var newXItem = DesignerItem.Create(contex.BlocksPalette, "NewTextFile");

        const string pathName = "Path";
        var (pathStr, Path_IsCS) = RuleBase.getAttributeOrInArgumentOrNull(pathName, xBlock, contex, options.ParentResult);

        if (pathStr != null)
        {
            newXItem.Content.Properties["Path"].Value = Path_IsCS ? pathStr : $"\"{pathStr}\"";
        }

        const string nameName = "Name";
        // The source Name feeds FileName. The two lookups are independent, so either property can
        // be set without the other.
        var (nameStr, Name_IsCS) = RuleBase.getAttributeOrInArgumentOrNull(nameName, xBlock, contex, options.ParentResult);

        if (nameStr != null)
        {
            newXItem.Content.Properties["FileName"].Value = Name_IsCS ? nameStr : $"\"{nameStr}\"";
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
