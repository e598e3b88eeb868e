using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    //UiPath.Excel.Activities.ExcelProcessScopeX
    //Excel アプリケーション スコープが変換される
    record ExcelApplicationScopeConvertResult : SequenceConvertResult
    {

    }
}
