/*
 * Converts a UiPath WriteLine activity into a Log designer item at Debug level, with its Value set
 * to the text to be written.
 */
using SherpaCore.Models;

using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    internal class WriteLineRule : Rule<WriteLineRule>
    {
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            _checkIsRuleMatched(in xBlock);

            DesignerItem helloMsg = DesignerItem.Create(contex.BlocksPalette, "Log");
            helloMsg.Content.Properties["Level"].Value = "Debug";

            //setProperty           
            string text;
            bool isVarOrExp;
            string textPropertyName = "Text";
            (text, isVarOrExp) = getAttributeOrInArgumentOrNull(in textPropertyName, in xBlock, in contex, options.ParentResult);
            if (text != null) { text = isVarOrExp ? text : $"\"{text}\""; }
            else
            {
                (DiagramProperty.TypeInfo _type, object value, bool _isOutArgument) = convertValue(in xBlock, contex, options.ParentResult);
                text = value == null ? null : value.ToString();
            }

            if (text != null)
            { helloMsg.Content.Properties["Value"].Value = text; }

            RuleConvertResult result = new RuleConvertResult() { HeadItem = helloMsg, Parent = options.ParentResult };
            _setDisplayName(in result, in xBlock, null);
            return result;
        }
    }
} 
