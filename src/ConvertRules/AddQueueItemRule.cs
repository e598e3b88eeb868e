using System;
using System.Collections.Generic;
using System.Text;
using Helpers;
using SherpaCore;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    /// <summary>
    /// Converter for add queue item rule.
    /// </summary>
    internal class AddQueueItemRule : Rule<AddQueueItemRule>
    {
        /*
        <orres:AddQueueItem DisplayName="Add Queue Item" ItemInformation="[QueueItemInfo]" Priority="Normal" QueueType="{x:Null}" SpecificContent="{x:Null}">
            <orres:AddQueueItem.ItemInformation>
                <InArgument x:TypeArguments="scg:IDictionary(x:String, x:Object)" Key="Hospital">[Hospital_Workbook.Range(Adress).Value]</InArgument>
                <InArgument x:TypeArguments="scg:IDictionary(x:String, x:Object)" Key="PersonId">[ArgPerson]</InArgument>
                <InArgument x:TypeArguments="scg:IDictionary(x:String, x:Object)" Key="PatientLastName">[lname.Item1]</InArgument>
                <InArgument x:TypeArguments="scg:IDictionary(x:String, x:Object)" Key="PatientName">[fname.Item1]</InArgument>
                <InArgument x:TypeArguments="scg:IDictionary(x:String, x:Object)" Key="Source">[File_Name]</InArgument>
            </orres:AddQueueItem.ItemInformation>
        </orres:AddQueueItem>
         */
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            // Rejects any block that is not an AddQueueItem element.
            this._checkIsRuleMatched(xBlock);
            var designerParent = SherpaCore.Models.DesignerItem.Create(contex.BlocksPalette, "OrchCreateTask");

            //UiPath.Orchestrator.Activities.UiPathOrchestrator.AddQueueItem.AddQueueItem
            //Arguments:
            //QueueType(argument or attribute) > Property Name
            //Priority(attribute) > Property Priority
            //ItemInformation(argument Dictionary<String, Object> - range: Key - attribute / value - text) > Property Parameters


            // QueueType
            var (queueType, queueType_LangType) = getAttributeOrInArgumentOrNull("QueueType", xBlock, contex, options.ParentResult);
            if (queueType != null)
            {
                // QueueType may be {x:Null}, and in that case Name stays at its default.
                designerParent.Content.Properties["Name"].Value = queueType_LangType ? queueType : $"\"{queueType}\"";
            }
            // The target needs a queue GUID that the source does not have, so it is always flagged
            // for manual entry.
            contex.AddMessageToLog(xBlock.IdRef + ": Property Queue GUID value should be manually changed!");


            // Only the nested InArgument items are read; the ItemInformation attribute and
            // SpecificContent are ignored. A missing child element is not guarded.
            var arguments = xBlock.FindInChildren("AddQueueItem.ItemInformation").FindAllInChildren("InArgument");

            // @{"Level"="Error"; "Message"="Error: Message ..."}
            var sb = new StringBuilder("@{").AppendLine();
            foreach (var argument in arguments)
            {
                var key = argument.GetAttribute("Key");
                var (_, lObject, _) = convertValue(argument, contex, options.ParentResult);
                // Values are emitted as convertValue gives them (a constant Text already quoted),
                // giving lines like "PersonId" = ArgPerson.
                sb.AppendLine($"\"{key}\" = {lObject}");
            }
            sb.AppendLine("}");
            designerParent.Content.Properties["Parameters"].Value = sb.ToString();

            // Priority
            designerParent.Content.Properties["Priority"].Value = xBlock.GetAttribute("Priority");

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
