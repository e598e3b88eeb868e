/*
 * Converts one source block into a FileAppend designer item whose target file and text come from
 * the block's FileName and Text values, each read from an attribute or an in-argument. The
 * finished item is returned as the head of a new result chained to the caller's parent result.
 */
using Helpers;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules;

internal class AppendLineRule : Rule<AppendLineRule>
{
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
        _checkIsRuleMatched(xBlock);

        var newXItem = DesignerItem.Create(contex.BlocksPalette, "FileAppend");

        const string fileNameName = "FileName";
        // When the returned flag is true the string is stored unchanged; when it is false it is
        // wrapped in double quotes as a literal, so C:\log.txt becomes "C:\log.txt". A null value
        // leaves the property as DesignerItem.Create built it.
        var (fileNameStr, FileName_IsCS) = RuleBase.getAttributeOrInArgumentOrNull(fileNameName, xBlock, contex, options.ParentResult);

        if (fileNameStr != null)
        {
            newXItem.Content.Properties["FileName"].Value = FileName_IsCS ? fileNameStr : $"\"{fileNameStr}\"";
        }

        const string TextName = "Text";
        var (text, Text_IsCS) = RuleBase.getAttributeOrInArgumentOrNull(TextName, xBlock, contex, options.ParentResult);

        if (text != null)
        {
            // The source Text goes into the item's Value property, not into a property named Text.
            newXItem.Content.Properties["Value"].Value = Text_IsCS ? text : $"\"{text}\"";
        }

        // AsLine is set to the string True on every call, whatever the source block holds.
        newXItem.Content.Properties["AsLine"].Value = "True";

        var result = new RuleConvertResult()
        {
            HeadItem = newXItem,
            Parent = options.ParentResult,
        };

        _setDisplayName(result, xBlock);

        return result;
    }
    
}
