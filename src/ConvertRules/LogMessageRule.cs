using System;
using System.Linq;
using Helpers;
using SherpaCore;
using static UiPathCnv.Business.UiPath.Constants;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    /// <summary>
    /// Converter for log message rule.
    /// </summary>
    internal class LogMessageRule : Rule<LogMessageRule>
    {
        /*
        <ui:LogMessage DisplayName="Log Message" Level="Trace" Message="[&quot;Path exists sucsessfuly.&quot;]" />
        <ui:LogMessage DisplayName="Log Message" Level="Trace" Message="[&quot;Processing: &quot; &amp; processingResultsToClose[0]]" />
         */
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            // Rejects any block that is not a LogMessage element.
            this._checkIsRuleMatched(xBlock);

            //--System.Diagnostics.Debug 
            //--Range: Level - attribute / Message - attribute or InArgument
            //--Property: Level / Value

            // Arguments:
            //  Level (attribute) > Property Level - hint: item-id: 109, 110 and 111
            //  Message (attribute or InArgument) > Property Value
            var designerParent = SherpaCore.Models.DesignerItem.Create(contex.BlocksPalette, "Log");

            // Level
            designerParent.Content.Properties["Level"].Value = xBlock.GetAttribute("Level");

            // Message
            var resultArg = xBlock.GetAttribute("Message");
            // If there is no Message attribute, the text is taken from the first nested value-type
            // element under LogMessage.Message.
            if (resultArg is null)
            {
                // If no matching child is found, this chain can fail. A child of {x:Null} is not
                // handled.
                var messageElement = xBlock.FindInChildren("LogMessage.Message").DeepFindInChildren(x => ValueTypes.Types.Contains(x.ActivityName)).Element;      // incaution: <x:null
                var innerXmlOption = false;
                resultArg = System.Web.HttpUtility.HtmlDecode(XmlHelper.InnerXml(messageElement, ref innerXmlOption));
            }
            // Strips the outer square brackets, so ["Path exists"] becomes "Path exists" before it
            // is converted.
            resultArg = StringExtentions.UnwrapSqureBrakets(resultArg).Item1;  // remove [?]
            designerParent.Content.Properties["Value"].Value = RuleBase.convertExpression(resultArg, contex, options.ParentResult);

            var operationConvertResult = new RuleConvertResult()
            {
                HeadItem = designerParent,
                Parent = options.ParentResult
            };

            _setDisplayName(operationConvertResult, xBlock);
            return operationConvertResult;
        }
    }
}
