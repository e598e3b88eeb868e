using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Helpers;
using SherpaCore;
using SherpaCore.Models;
using UiPathCnv.Business.Sherpa;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    /// <summary>
    /// Converter for add log fields rule.
    /// </summary>
    internal class AddLogFieldsRule : Rule<AddLogFieldsRule>
    {
        /*
        <ui:AddLogFields DisplayName="Add Log Fields" activitiy_idRef="35">
			<ui:AddLogFields.Fields>
				<InArgument x:TypeArguments="scg:IDictionary(x:String, x:Object)" Key="Timestamp" scg:TypeReference="xs:string">["2022-07-30 23:08:27.926"]</InArgument>
				<InArgument x:TypeArguments="scg:IDictionary(x:String, x:Object)" Key="Level" scg:TypeReference="xs:string">["Error"]</InArgument>
				<InArgument x:TypeArguments="scg:IDictionary(x:String, x:Object)" Key="Message" scg:TypeReference="xs:string">["Error: Message Name: Timestamp Path exists sucsessfuly. System.Runtime.InteropServices.COMException (0x800A03EC): Exception from HRESULT: 0x800A03EC\r\nat System.RuntimeType.ForwardCallToInvokeMember(String memberName, BindingFlags flags, Object target, Int32[] aWrapperTypes, MessageData& msgData)\r\nat UiPath.Excel.Activities.ForEachRangeExcelRow..."]</InArgument>
			</ui:AddLogFields.Fields>
		</ui:AddLogFields>
         */
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            // Rejects any block that is not an AddLogFields element.
            this._checkIsRuleMatched(xBlock);

            var designerParent = DesignerItem.Create(contex.BlocksPalette, "OrchAddLogFields");

            // Assumes the Fields child exists; there is no null check here, unlike InvokeCode.
            var arguments = xBlock.FindInChildren("AddLogFields.Fields").FindAllInChildren("InArgument");

            // @{"Level"="Error"; "Message"="Error: Message ..."}
            var sb = new StringBuilder("@{").AppendLine();
            foreach (var argument in arguments)
            {
                var key = argument.GetAttribute("Key");
                var (_, lObject, _) = convertValue(argument, contex, options.ParentResult);
                // Each field goes on its own line, its value as convertValue gives it (a constant
                // Text already quoted), so Level "Error" gives "Level" = "Error". Keys are not
                // escaped.
                sb.AppendLine($"\"{key}\" = {lObject}");
            }
            sb.AppendLine("}");
            // An empty field list still produces the two-line literal @{ and }.
            designerParent.Content.Properties["Fields"].Value = sb.ToString();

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
