/*
 * Converts a UiPath BrowserScope block into a BrowserScopeConvertResult. Its first sub-result
 * holds a new ConnectBrowser designer item, and its body Sequence is converted as a later
 * sub-result. The ProcessID continues numbering from the nearest enclosing browser scope, so
 * nested scopes get increasing $ProcessIDn values. BrowserType is limited to IE, Chrome or Edge,
 * with Chrome as the fallback. The tab name comes from the selector's title attribute, and a log
 * message asks for a manual edit when no title is found. Nested rules find this scope by searching
 * their parent results with the two static helpers.
 */
using DiagramDesigner;
using Helpers;
using SherpaCore;
using SherpaCore.Models;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    internal class BrowserScopeRule : Rule<BrowserScopeRule>
    {
        /// <summary>
        /// Walks up the parent chain with SearchParent and returns the first
        /// BrowserScopeConvertResult, or null when the search yields no such result.
        /// </summary>
        public static BrowserScopeConvertResult? GetNearestBrowserScopeResultOrNull(in RuleConvertResult parentResult)
        {
            var connectBroResult = parentResult.SearchParent(r => r is BrowserScopeConvertResult) as BrowserScopeConvertResult;
            return connectBroResult;
        }
        public static DesignerItem? GetNearestConnectBrowserOrNull(in RuleConvertResult parentResult)
        {
            var connectBroResult = GetNearestBrowserScopeResultOrNull(in parentResult);
            if (connectBroResult is null)
            {
                return null;
            }
            // The first sub-result's head item is taken as the ConnectBrowser item, which depends
            // on _convert adding that result before the body result. First() throws if the scope
            // result has no sub-results.
            var connectBro = connectBroResult.Results.First().HeadItem;
            Expression<Func<bool>> isConnectBrowser = () => connectBro.Content.InternalName == "ConnectBrowser";
            // Asserts that the head item really is a ConnectBrowser block before it is handed back
            // to callers.
            Should.True(ref isConnectBrowser);
            return connectBro;
        }
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            // Guards against being called with a block this rule does not match.
            _checkIsRuleMatched(in xBlock);
            // Stays 0 when there is no enclosing scope, so the outermost scope gets $ProcessID1.
            var nextProcessIdNum = 0;
            if (options.ParentResult is not null)
            {
                var bsConn = GetNearestConnectBrowserOrNull(parentResult: options.ParentResult);
                if (bsConn is not null)
                {
                    var prevProcId = bsConn.Content.Properties["ProcessID"].Value;
                    // endNumRegex captures the trailing digits, e.g. "$ProcessID3" gives num 3,
                    // and this scope's item then gets "$ProcessID4".
                    var numMatch = endNumRegex.Match(prevProcId);
                    Expression<Func<bool>> isNumMatched = () => numMatch.Success;
                    Should.True(ref isNumMatched);
                    var prevProcIdNum = int.Parse(numMatch.Groups["num"].Value);
                    nextProcessIdNum = prevProcIdNum;
                }
            }
            // Converted activity
            var blocksPalette = contex.BlocksPalette;
            var blockName = "ConnectBrowser";
            Guid? itemId = null;
            var headItem = DesignerItem.Create(ref blocksPalette, ref blockName, ref itemId);
            headItem.Content.Properties["ProcessID"].Value = $"$ProcessID{nextProcessIdNum + 1}";

            var strBrowserType = xBlock.GetAttribute("BrowserType");
            var varnames = new List<string>
            {
                "IE",
                "Chrome",
                "Edge"
            };
            // Any missing or unlisted browser type falls back to Chrome.
            if (strBrowserType is not null && varnames.Contains(strBrowserType))
            {
                headItem.Content.Properties["BrowserType"].Value = strBrowserType;
            }
            else
            {
                headItem.Content.Properties["BrowserType"].Value = "Chrome";
            }

            string? tabName = null;
            // Only a literal selector is searched for a title, because an expression selector has
            // already been translated and is not plain selector text.
            var (selector, isExpressiio) = getAttributeOrInArgumentOrNull("Selector", in xBlock, in contex, options.ParentResult);
            if (selector is not null && !isExpressiio)
            {
                // The tab name runs to the quote that closes title=.
                var regArgs = new Regex("title='([^']*)'");
                // Group 1 is the text between the quotes: for title='Inbox' the TabName becomes
                // "Inbox" wrapped in double quotes, which makes it a string literal.
                var regArgsMatch = regArgs.Match(selector);
                tabName = (regArgsMatch.Success && regArgsMatch.Groups.Count > 0)
                    ? regArgsMatch.Groups[1].Value
                    : null;
                if (!string.IsNullOrEmpty(tabName))
                {
                    headItem.Content.Properties["TabName"].Value = $"\"{tabName}\"";
                }
            }
            // The message is logged when the selector is absent, is an expression, or has no
            // non-empty title.
            if (string.IsNullOrEmpty(tabName))
            {
                contex.AddMessageToLog.Invoke($"{xBlock.IdRef}: Property TabName value should be manually changed!");
            }

            var result = new BrowserScopeConvertResult
            {
                IdRef = xBlock.IdRef,

                Parent = options.ParentResult
            };
            // This must be the first AddResult call, because GetNearestConnectBrowserOrNull reads
            // Results.First().
            result.AddResult(new RuleConvertResult
            {
                HeadItem = headItem,
                Parent = options.ParentResult
            });
            var bodyActivity = xBlock.FindInChildren("BrowserScope.Body")
                .FindInChildren("ActivityAction");
            // Convert body sequence
            var bodyAction = bodyActivity.FindInChildren("Sequence");
            if (bodyAction != null)
            {
                // The body is converted with this result as ParentResult, so rules inside it can
                // find this scope and continue its ProcessID numbering.
                var rule = FindRule(bodyAction);
                var res = rule.Convert(bodyAction, contex, options with
                {
                    ParentResult = result,
                    ParentRule = this
                });
                result.AddResult(res);
            }

            // DisplayName
            _setDisplayName(result, in xBlock);

            return result;
        }
    }
}
