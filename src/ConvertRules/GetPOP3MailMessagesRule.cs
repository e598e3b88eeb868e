/*
 * Converts a UiPath Get POP3 Mail Messages block into a designer item of palette kind
 * "GetPOP3MailMessages". _convert first checks that the block matches this rule. It then copies
 * server, port, login, password, timeout, message count and SSL choice onto the item's properties
 * and maps the Messages out-argument to Result. Last, it wraps the item in a RuleConvertResult
 * under options.ParentResult. A source value that comes back null leaves its target property as
 * the palette created it.
 */
#nullable enable

using SherpaCore.Models;
using UiPathCnv.Business.UiPath.Models;
using static UiPathCnv.Business.ConvertRules.RuleBase;

namespace UiPathCnv.Business.ConvertRules {
    /// <summary>Convert rule of the Get POP3 Mail Messages activity.</summary>
    internal class GetPOP3MailMessagesRule : Rule<GetPOP3MailMessagesRule> {
        /// <summary>Takes expression of a UiPath activity and creates a System Sherpa activity instance.</summary>
        /// <param name="xBlock">The UiPath activity representation.</param>
        /// <param name="contex">Current convert context.</param>
        /// <param name="options">Optional arguments of convertation.</param>
        /// <returns>The created System Sherpa activity instance.</returns>
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options) {
            _checkIsRuleMatched(xBlock);

            var element = DesignerItem.Create(contex.BlocksPalette, "GetPOP3MailMessages");

            // Server, Email and Password are text. An expression is kept as written, while a
            // literal is wrapped in double quotes, so host1 becomes "host1".
            var (server, isServerExpression) = getAttributeOrInArgumentOrNull("Server", xBlock, contex, options.ParentResult);
            if(server != null) {
                element.Content.Properties["Server"].Value = isServerExpression ? server : $"\"{server}\"";
            }

            // Port is numeric, so it is copied unquoted whether it comes as a literal or an
            // expression.
            if(getAttributeOrInArgumentOrNull("Port", xBlock, contex, options.ParentResult).Item1 is string port) {
                element.Content.Properties["Port"].Value = port;
            }

            var (login, isLoginExpression) = getAttributeOrInArgumentOrNull("Email", xBlock, contex, options.ParentResult);
            if(login != null) {
                element.Content.Properties["Login"].Value = isLoginExpression ? login : $"\"{login}\"";
            }

            var (password, isPasswordExpression) = getAttributeOrInArgumentOrNull("Password", xBlock, contex, options.ParentResult);
            if(password != null) {
                element.Content.Properties["Password"].Value = isPasswordExpression ? password : $"\"{password}\"";
            }

            // TimeoutMS is in milliseconds and is written as a division, so a literal 30000
            // becomes the expression 30000 / 1000, which evaluates to 30.
            if(getAttributeOrInArgumentOrNull("TimeoutMS", xBlock, contex, options.ParentResult).Item1 is string timeout) {
                element.Content.Properties["Timeout"].Value = $"{timeout} / 1000";
            }

            if(getAttributeOrInArgumentOrNull("Top", xBlock, contex, options.ParentResult).Item1 is string topCount) {
                element.Content.Properties["TopCount"].Value = topCount;
            }

            // An absent attribute leaves UseSSL untouched. "None" in any letter case gives False,
            // and every other value gives True.
            if(xBlock.GetAttribute("SecureConnection") is string secureConnection) {
                element.Content.Properties["UseSSL"].Value = secureConnection.Equals("None", System.StringComparison.OrdinalIgnoreCase)
                    ? "False" : "True";
            }

            // The out-argument names the variable that receives the messages, and it is passed
            // through convertExpression against the parent result before it goes into Result.
            var messages = xBlock.GetOutArgument("GetPOP3MailMessages.Messages", contex.LangReference).argumentValue;
            element.Content.Properties["Result"].Value = convertExpression(messages, contex, options.ParentResult);

            var result = new RuleConvertResult {
                HeadItem = element,
                Parent = options.ParentResult
            };

            _setDisplayName(result, xBlock);

            return result;
        }
    }
}
