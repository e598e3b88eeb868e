/*
 * Sequence result for opening an application, carrying its selector and window values.
 */
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    //UiPath.Core.Activities.OpenApplication
    //アプリケーション開始
    record OpenApplicationConvertResult : SequenceConvertResult
    {
        public string UiPathSelector { get; init; }
        public string Window { get; init; }
    }
}
