/*
 * Converts a JavaScript-injection block into a RunJavaScript item. Like the go-back rule, it
 * copies the ProcessID from the nearest browser-opening or browser-scope ancestor. It then fills
 * the wait time from the target's timeout, the script code from an attribute or input argument,
 * and the result from the output argument.
 */
using UiPathCnv.Business.UiPath.Models;
using SherpaCore.Models;
using static SherpaCore.Models.DiagramProperty;

namespace UiPathCnv.Business.ConvertRules
{
    class InjectJsScriptRule :
        Rule<InjectJsScriptRule>
    {
        protected override RuleConvertResult _convert
            (XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            _checkIsRuleMatched(xBlock);

            var runJs = DesignerItem.Create(contex.BlocksPalette, "RunJavaScript");

            //親をさかのぼって、ブラウザ起動を探す
            RuleConvertResult launchPattern = options.ParentResult.SearchParent(p =>
                p is OpenBrowserConvertResult || p is BrowserScopeConvertResult);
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
                runJs.Content.Properties["ProcessID"].Value =
                    launchBrowser.Content.Properties["ProcessID"].Value;
            }
            //ターゲットノードを探す

            if (xBlock.FindInChildren("InjectJsScript.Target")?.FindInChildren("Target") is {} target)
            {
                //ターゲットのタイムアウトの設定
                var (time, _) = target.GetInArgumentOrNull("Target.TimeoutMS", contex.LangValue);
                // A null or empty timeout also leaves WaitTime untouched.
                if (!string.IsNullOrEmpty(time))
                {
                    // The timeout is in milliseconds and is written as a division expression
                    // rather than computed; for example, 30000 becomes "30000 / 1000".
                    runJs.Content.Properties["WaitTime"].Value = $"{time} / 1000";
                }

            }

            // The script may come from an attribute or an input argument, and scriptIsExp tells
            // whether it must be kept as an expression.
            var (script, scriptIsExp) = getAttributeOrInArgumentOrNull("ScriptCode", xBlock,
                contex, options.ParentResult);

            // A null script leaves JavaScriptCode unchanged; a literal is quoted, its own quotes
            // doubled, and an expression is kept as is.
            if (script != null)
            {
                runJs.Content.Properties["JavaScriptCode"].Value =
                    scriptIsExp ? script : $"\"{script.Replace("\"", "\"\"")}\"";

            }

            //結果の設定

            var (scriptOutput, _, _) = xBlock
               .GetOutArgument("ScriptOutput", contex.LangReference);
            //戻り値を変数に設定
            var to = convertExpression(scriptOutput, contex, options.ParentResult);
            // The output argument always passes through convertExpression, whether or not it was
            // an expression.
            runJs.Content.Properties["Result"].Value = to;
            

            var result = 
                new RuleConvertResult { HeadItem = runJs, Parent = options.ParentResult };
            _setDisplayName(result, xBlock);
            return result;
        }
    }
}
