/*
 * Maps a copy-file block onto a CopyItem designer item. The block's Destination and Path values
 * become DestinationPath and SourcePath, each stored as an expression or as a quoted literal, and
 * a non-blank Overwrite attribute is carried over. The item is returned as the head of a new
 * result attached to the caller's parent, after the display name is applied.
 */
using UiPathCnv.Business.UiPath.Models;
using Helpers;

namespace UiPathCnv.Business.ConvertRules;

internal class CopyFileRule: Rule<CopyFileRule>
{
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
        _checkIsRuleMatched(xBlock);
        
        var newXItem = DesignerItem.Create(contex.BlocksPalette, "CopyItem");

        const string destinationName = "Destination";
        // A true flag stores the string unchanged and a false flag wraps it in double quotes; a
        // null value skips DestinationPath entirely.
        var (destinationStr, DestinationPath_IsCS) = RuleBase.getAttributeOrInArgumentOrNull(destinationName, xBlock, contex, options.ParentResult);

        if (destinationStr != null)
        {
            newXItem.Content.Properties["DestinationPath"].Value = DestinationPath_IsCS ? destinationStr : $"\"{destinationStr}\"";
        }

        const string pathName = "Path";
        var (pathStr, SourcePath_IsCS) = RuleBase.getAttributeOrInArgumentOrNull(pathName, xBlock, contex, options.ParentResult);

        if (pathStr != null)
        {
            newXItem.Content.Properties["SourcePath"].Value = SourcePath_IsCS ? pathStr : $"\"{pathStr}\"";
        }

        // Overwrite is read only from the attribute, never from an argument, and is copied
        // verbatim without quotes.
        var overWrite = xBlock.GetAttribute("Overwrite");

        if (!String.IsNullOrWhiteSpace(overWrite))
        {
            newXItem.Content.Properties["Overwrite"].Value = overWrite;
        }

        var result = new RuleConvertResult()
        {
            HeadItem = newXItem,
            Parent = options.ParentResult,
        };

        // _setDisplayName takes the finished result, so it runs after HeadItem is set.
        _setDisplayName(result, xBlock);

        return result;
    }
}
