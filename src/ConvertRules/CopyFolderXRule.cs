/*
 * Converts a folder-copy block into the same CopyItem designer item that files use, reading the
 * source from From and the destination from To through the attribute-or-in-argument lookup. Values
 * that are found are stored either as expressions or as quoted literals. A non-blank Overwrite
 * attribute is copied as is, and the item heads a result linked to the parent result.
 */
using UiPathCnv.Business.UiPath.Models;
using Helpers;

namespace UiPathCnv.Business.ConvertRules;

internal class CopyFolderXRule: Rule<CopyFolderXRule>
{
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
        _checkIsRuleMatched(xBlock);
        
        var newXItem = DesignerItem.Create(contex.BlocksPalette, "CopyItem");

        const string dirName = "To";
        // To maps to DestinationPath and From maps to SourcePath. A null lookup skips the
        // property, and a false flag quotes the value, so D:\out becomes "D:\out".
        var (dirStr, DestinationPath_IsCS) = RuleBase.getAttributeOrInArgumentOrNull(dirName, xBlock, contex, options.ParentResult);

        if (dirStr != null)
        {
            newXItem.Content.Properties["DestinationPath"].Value = DestinationPath_IsCS ? dirStr : $"\"{dirStr}\"";
        }

        const string fromName = "From";
        var (pathStr, SourcePath_IsCS) = RuleBase.getAttributeOrInArgumentOrNull(fromName, xBlock, contex, options.ParentResult);

        if (pathStr != null)
        {
            newXItem.Content.Properties["SourcePath"].Value = SourcePath_IsCS ? pathStr : $"\"{pathStr}\"";
        }

        var overWrite = xBlock.GetAttribute("Overwrite");

        // The whitespace check lets only a non-blank string through, and it is stored without
        // quotes.
        if (!String.IsNullOrWhiteSpace(overWrite))
        {
            newXItem.Content.Properties["Overwrite"].Value = overWrite??"";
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
