using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    //UiPath.Web.Activities.OpenBrowserCore
    //ブラウザー開始
    record OpenBrowserConvertResult : SequenceConvertResult
    {

    }
}
