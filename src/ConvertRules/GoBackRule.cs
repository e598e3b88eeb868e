/*
 * Converts a browser go-back block into a GoBackInternet item. It searches up the parent results
 * for the nearest browser-opening or browser-scope result and asks the matching rule for that
 * result's launching item. It then copies that item's ProcessID so both act on the same browser;
 * with no such ancestor, ProcessID keeps its created value.
 */
using UiPathCnv.Business.UiPath.Models;
using SherpaCore.Models;
using static SherpaCore.Models.DiagramProperty;

namespace UiPathCnv.Business.ConvertRules
{
    class GoBackRule :
        Rule<GoBackRule>
    {
        protected override RuleConvertResult _convert
            (XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            _checkIsRuleMatched(xBlock);

            var goBackInternet =
                DesignerItem.Create(contex.BlocksPalette, "GoBackInternet");

            //親をさかのぼって、ブラウザ起動を探す
            RuleConvertResult launchPattern = options.ParentResult.SearchParent(p =>
                p is OpenBrowserConvertResult || p is BrowserScopeConvertResult);
            // The kind of ancestor found chooses which rule locates the launch item, both starting
            // from the direct parent, and either lookup may still return null.
            DesignerItem launchBrowser = launchPattern switch
            {
                //ブラウザ起動処理が見つかったら
                OpenBrowserConvertResult => OpenBrowserRule.GetNearestLaunchBrowserOrNull(options.ParentResult),
                BrowserScopeConvertResult => BrowserScopeRule.GetNearestConnectBrowserOrNull(options.ParentResult),
                _ => null
            };

            if (launchBrowser != null)
            {
                //ブラウザ起動のプロセスIDをこのアクティビティのプロセスIDに設定
                goBackInternet.Content.Properties["ProcessID"].Value =
                    launchBrowser.Content.Properties["ProcessID"].Value;
            }

            var result = new RuleConvertResult { HeadItem = goBackInternet, Parent = options.ParentResult };
            _setDisplayName(result, xBlock);

            return result;
        }
        
    }
}
