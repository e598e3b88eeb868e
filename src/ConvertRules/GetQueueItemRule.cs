/*
 * Converts a transaction-fetch block into an OrchGetLastTask designer item. The block's
 * TransactionItem out argument, passed through convertExpression, becomes TaskObject. A log
 * message asks for the queue identifier to be changed by hand.
 */
using System;
using System.Collections.Generic;
using Helpers;
using SherpaCore;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    /// <summary>
    /// Converter for get transaction item rule.
    /// </summary>
    internal class GetQueueItemRule : Rule<GetQueueItemRule>
    {
        /*
        <act:GetTransactionItem DisplayName="Get Transaction Item" QueueType="{x:Null}" SpecificContent="{x:Null}" TransactionItem="[QueueItem]" />
         */
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            this._checkIsRuleMatched(xBlock);

            var designerParent = SherpaCore.Models.DesignerItem.Create(contex.BlocksPalette, "OrchGetLastTask");

            // UiPath.Core.Activities.GetTransactionItem

            contex.AddMessageToLog(xBlock.IdRef + ": Property Queue GUID value should be manually changed!");

            //TransactionItem(out argument) > Property TaskObject
            var resultArg = xBlock.GetAttributeOrOutArgumentOrNull("TransactionItem", contex.LangReference).Item1;
            // The out target, such as the one from TransactionItem="[QueueItem]", is rewritten by
            // convertExpression in the context of the parent result before it is stored as
            // TaskObject.
            resultArg = RuleBase.convertExpression(resultArg, contex, options.ParentResult);
            designerParent.Content.Properties["TaskObject"].Value = resultArg;

            // Parent links the new item to the enclosing converted result, so nested rules can
            // search upward through it.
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
