/*
 * Converts a move-file block into a MoveItem designer item. The block's Destination and Path
 * become DestinationPath and SourcePath, each stored as an expression or as a quoted literal. A
 * non-blank Overwrite attribute is copied verbatim, and TypeItem is fixed to File. The item heads
 * a new result linked to the caller's parent result, and the display name is applied last.
 */
using UiPathCnv.Business.UiPath.Models;
using Helpers;

namespace UiPathCnv.Business.ConvertRules;

internal class MoveFileRule: Rule<MoveFileRule>
{
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
        _checkIsRuleMatched(xBlock);
        
        var newXItem = DesignerItem.Create(contex.BlocksPalette, "MoveItem");

        const string destinationName = "Destination";
        // A true flag stores the value unchanged and a false flag quotes it, so C:\a.txt becomes
        // "C:\a.txt". A null value leaves DestinationPath as it was created.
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

        // Overwrite comes only from the attribute. Null, empty or whitespace values skip the
        // assignment, and any other value is stored unquoted.
        var overWrite = xBlock.GetAttribute("Overwrite");

        if (!String.IsNullOrWhiteSpace(overWrite))
        {
            newXItem.Content.Properties["Overwrite"].Value = overWrite;
        }
        
        // File is the value that separates this output from the folder-move rule, which builds the
        // same MoveItem with Directory.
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
