/*
 * Abstract base for flowchart node results, holding a Reference string and a test for FlowStep,
 * FlowDecision or FlowSwitch activity names.
 */
using SherpaCore;

namespace UiPathCnv.Business.ConvertRules
{
    abstract record FlowChildResult : RuleConvertResult
    {
        string? reference = null;
        public string Reference { get => reference!; init => reference = value; }
        static public bool IsFlowChild(in string activityName) =>
            activityName is "FlowStep" or "FlowDecision" or "FlowSwitch";
    }
}
