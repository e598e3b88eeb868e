using System;
using System.Collections.Generic;
using System.Text;
using Helpers;
using SherpaCore;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    /// <summary>
    /// Converter for add transaction item rule.
    /// </summary>
    internal class AddTransactionItemRule : Rule<AddTransactionItemRule>
    {
        /*
        <orres:AddTransactionItem DisplayName="Add Transaction Item" Priority="Normal" QueueType="{x:Null}" SpecificContent="{x:Null}" TransactionInformation="[QueueItemInfo]">
            <orres:AddTransactionItem.TransactionInformation>
                <InArgument x:TypeArguments="scg:IDictionary(x:String, x:Object)" Key="Hospital">[Hospital_Workbook.Range(Adress).Value]</InArgument>
                <InArgument x:TypeArguments="scg:IDictionary(x:String, x:Object)" Key="PersonId">[ArgPerson]</InArgument>
                <InArgument x:TypeArguments="scg:IDictionary(x:String, x:Object)" Key="PatientLastName">[lname.Item1]</InArgument>
                <InArgument x:TypeArguments="scg:IDictionary(x:String, x:Object)" Key="PatientName">[fname.Item1]</InArgument>
            </orres:AddTransactionItem.TransactionInformation>
        </orres:AddTransactionItem>
         */
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            // Rejects any block that is not an AddTransactionItem element.
            this._checkIsRuleMatched(xBlock);

            // Maps to the same target block as AddQueueItem, but Priority is not copied here.
            var designerParent = SherpaCore.Models.DesignerItem.Create(contex.BlocksPalette, "OrchCreateTask");

            // QueueType
            var (queueType, queueType_LangType) = getAttributeOrInArgumentOrNull("QueueType", xBlock, contex, options.ParentResult);
            if (queueType != null)
            {
                designerParent.Content.Properties["Name"].Value = queueType_LangType ? queueType : $"\"{queueType}\"";
            }
            // The queue GUID has no source counterpart and must always be set by hand.
            contex.AddMessageToLog(xBlock.IdRef + ": Property Queue GUID value should be manually changed!");


            // Only the nested InArgument items are read; the TransactionInformation attribute is
            // ignored, and a missing child element is not guarded.
            var arguments = xBlock.FindInChildren("AddTransactionItem.TransactionInformation").FindAllInChildren("InArgument");

            // @{"Level"="Error"; "Message"="Error: Message ..."}
            var sb = new StringBuilder("@{").AppendLine();
            foreach (var argument in arguments)
            {
                var key = argument.GetAttribute("Key");
                var (_, lObject, _) = convertValue(argument, contex, options.ParentResult);
                // Values are emitted as convertValue gives them (a constant Text already quoted),
                // and keys are emitted unescaped.
                sb.AppendLine($"\"{key}\" = {lObject}");
            }
            sb.AppendLine("}");
            // With no items, the value is just @{ and } on separate lines.
            designerParent.Content.Properties["Parameters"].Value = sb.ToString();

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
