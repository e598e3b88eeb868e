/*
 * Converts a move-folder block into a MoveItem designer item. The block's To and From become
 * DestinationPath and SourcePath, each stored as an expression or as a quoted literal. A non-blank
 * Overwrite attribute is copied as is, and TypeItem is fixed to Directory. The item heads a new
 * result linked to the caller's parent result, and the display name is applied last.
 */
using UiPathCnv.Business.UiPath.Models;
using Helpers;

namespace UiPathCnv.Business.ConvertRules;

internal class MoveFolderXRule: Rule<MoveFolderXRule>
{
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
        _checkIsRuleMatched(xBlock);
        
        var newXItem = DesignerItem.Create(contex.BlocksPalette, "MoveItem");

        const string destinationName = "To";
        // To maps to DestinationPath. A false flag quotes the value, so D:\old becomes "D:\old",
        // and a null skips the property.
        var (destinationStr, DestinationPath_IsCS) = RuleBase.getAttributeOrInArgumentOrNull(destinationName, xBlock, contex, options.ParentResult);

        if (destinationStr != null)
        {
            newXItem.Content.Properties["DestinationPath"].Value = DestinationPath_IsCS ? destinationStr : $"\"{destinationStr}\"";
        }

        const string pathName = "From";
        var (pathStr, SourcePath_IsCS) = RuleBase.getAttributeOrInArgumentOrNull(pathName, xBlock, contex, options.ParentResult);

        if (pathStr != null)
        {
            newXItem.Content.Properties["SourcePath"].Value = SourcePath_IsCS ? pathStr : $"\"{pathStr}\"";
        }

        var overWrite = xBlock.GetAttribute("Overwrite");

        // Only a non-blank Overwrite string gets past this check, and it is stored without quotes.
        if (!String.IsNullOrWhiteSpace(overWrite))
        {
            newXItem.Content.Properties["Overwrite"].Value = overWrite??"";
        }
        
        // Directory is what separates this output from the file-move rule's MoveItem, which uses
        // File.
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
