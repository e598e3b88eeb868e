/*
 * Converts a type-secure-text UI activity into a SetUIText designer item. Its UITextValue reads
 * the plain password out of a NetworkCredential built around the secure text. The wrapping
 * expression comes from the shared expressionConverter, and the text is spliced into the converted
 * result afterwards.
 */
using SherpaCore.Models;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UiPathCnv.Business.Models;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    internal class TypeSecureTextRule : BaseUiActivityRule<TypeSecureTextRule>
    {
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            _checkIsRuleMatched(xBlock);
            DesignerItem designerItem = DesignerItem.Create(contex.BlocksPalette, "SetUIText");
            (string selector, string? processId) = _getSelectorAndProcessID(xBlock, options.ParentResult);
            designerItem.Content.Properties["Selector"].Value = selector;
            if (processId != null)
            {
                designerItem.Content.Properties["ProcessID"].Value = processId;
            }

            string? text;
            bool isVariable;
            (text, isVariable) = getAttributeOrInArgumentOrNull("SecureText", xBlock, contex, options.ParentResult, false);
            if (text != null)
            {
                text = isVariable ? text : $"\"{text}\"";
                // A fixed quoted literal is converted twice, once inside the wrapper and once on
                // its own. Replacing the literal's converted form with the text then puts the text
                // where the literal stood, whatever syntax the converter outputs.
                string expectedString = "\"qqqqqq\"";
                var dic = new Dictionary<string, string>
                {
                };
                var convertedExpression = RuleBase.expressionConverter.Convert($"new System.Net.NetworkCredential(string.Empty, {expectedString}).Password;", dic, true, false, out _);
                var convertedPlaceholder = RuleBase.expressionConverter.Convert(expectedString, dic, true, false, out _);
                // The text is inserted after conversion, so it never passes through the converter
                // itself.
                convertedExpression = convertedExpression.Replace(convertedPlaceholder, text);
                designerItem.Content.Properties["UITextValue"].Value = convertedExpression;
            }

            RuleConvertResult conv = new() { HeadItem = designerItem, Parent = options.ParentResult };

            _setDisplayName(conv, xBlock);
            return conv;
        }

    }
}
