using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    //UiPath.Web.Activities.BrowserScopeCore
    //ブラウザースコープ変換
    record BrowserScopeConvertResult : SequenceConvertResult
    {

    }
}
