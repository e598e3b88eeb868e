/*
 * Sequence result for one converted workflow, adding its file path, number, name and arguments as
 * init-only data.
 */
using System.Collections.Generic;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    record WorkflowConvertResult :
        SequenceConvertResult
    {
        internal string UipFilePath { get; init; }
        internal int Number { get; init; }
        internal string WorkflowName { get; init; }
        internal IEnumerable<WorkflowArgument> Arguments { get; init; }
    }
}
