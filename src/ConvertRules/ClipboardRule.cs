/*
 * Holds two clipboard rules. One turns a read into a GetClipboard item whose Result receives the
 * converted output variable. The other turns a write into a SetClipboard item whose Value holds
 * the text. Both build their result with the caller's parent and then set its display name.
 */
using UiPathCnv.Business.Sherpa;
using UiPathCnv.Business.UiPath.Models;

using SherpaCore.Models;


namespace UiPathCnv.Business.ConvertRules;

internal class GetFromClipboardRule : Rule<GetFromClipboardRule>
{
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
        _checkIsRuleMatched(xBlock);

        var item = DesignerItem.Create(contex.BlocksPalette, "GetClipboard");

        // The output target is taken only from the GetFromClipboard.Result out argument; no
        // attribute is checked.
        var resultRef = xBlock.GetOutArgument("GetFromClipboard.Result", contex.LangReference).argumentValue;

        var resultValue = convertExpression(resultRef, contex, options.ParentResult);

        item.Content.Properties["Result"].Value = resultValue;


        var result = new RuleConvertResult
        {
            HeadItem = item,
            Parent = options.ParentResult,
        };

        _setDisplayName(result, xBlock);

        return result;
    }
}

internal class SetToClipboardRule : Rule<SetToClipboardRule>
{
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
        _checkIsRuleMatched(xBlock);

        var item = DesignerItem.Create(contex.BlocksPalette, "SetClipboard");

        (var value, var isReference) = getAttributeOrInArgumentOrNull("Text", xBlock, contex, options.ParentResult);

        if (value is not null)
        {
            // A literal text is quoted, so Hello becomes "Hello", while a reference passes through
            // unchanged.
            item.Content.Properties["Value"].Value = isReference
                ? value
                : '"' + value + '"';
        }


        var result = new RuleConvertResult
        {
            HeadItem = item,
            Parent = options.ParentResult,
        };

        _setDisplayName(result, xBlock);

        return result;
    }
}
