/*
 * Record for one converted variable, linking its UiPath name to its Sherpa name and the result
 * that contains it.
 */
using System;
using UiPathCnv.Business.ConvertRules;

namespace UiPathCnv.Business
{
    internal record SherpaVarible(string UipName, string Name, RuleConvertResult ContanierResult, 
        in bool isGlobal, SherpaCore.Models.DiagramProperty.TypeInfo Type, object Value, string workflowName)
    {
        /// <summary>
        /// Finds the enclosing process result by SearchParent from the container.
        /// </summary>
        public RuleConvertResult OwnerProcess
        {
            get
            {
                return ContanierResult.SearchParent(r => r is ProcessConvertResult);
            }
        }
    }
}
