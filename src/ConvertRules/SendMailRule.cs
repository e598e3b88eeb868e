/*
 * Converts a UiPath Send Mail block into a "SendMailMessage" item. Connection settings (login,
 * password, server, port, timeout, SSL) are copied first, then sender, recipients, subject, body,
 * attachments and the HTML flag. Each value read through getAttributeOrInArgumentOrNull is skipped
 * when null, kept as written when it is an expression, and quoted when it is a literal.
 * Attachments can be set by two steps, and the later one wins, so the order of those steps
 * matters.
 */
#nullable enable

using System.Linq;
using SherpaCore.Models;
using UiPathCnv.Business.UiPath.Models;
using static UiPathCnv.Business.ConvertRules.RuleBase;

namespace UiPathCnv.Business.ConvertRules {
    internal class SendMailRule : Rule<SendMailRule> {
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options) {
            _checkIsRuleMatched(xBlock);

            var element = DesignerItem.Create(contex.BlocksPalette, "SendMailMessage");

            var (login, isLoginExpression) = getAttributeOrInArgumentOrNull("Email", xBlock, contex, options.ParentResult);
            if(login != null) {
                element.Content.Properties["Login"].Value = isLoginExpression ? login : $"\"{login}\"";
            }

            var (password, isPasswordExpression) = getAttributeOrInArgumentOrNull("Password", xBlock, contex, options.ParentResult);
            if(password != null) {
                element.Content.Properties["Password"].Value = isPasswordExpression ? password : $"\"{password}\"";
            }

            var (server, isServerExpression) = getAttributeOrInArgumentOrNull("Server", xBlock, contex, options.ParentResult);
            if(server != null) {
                element.Content.Properties["Server"].Value = isServerExpression ? server : $"\"{server}\"";
            }

            // Port is numeric and is copied unquoted in both literal and expression form.
            if(getAttributeOrInArgumentOrNull("Port", xBlock, contex, options.ParentResult).Item1 is string port) {
                element.Content.Properties["Port"].Value = port;
            }

            // Milliseconds are turned into a division expression, so 60000 becomes 60000 / 1000,
            // which is 60.
            if(getAttributeOrInArgumentOrNull("TimeoutMS", xBlock, contex, options.ParentResult).Item1 is string timeout) {
                element.Content.Properties["Timeout"].Value = $"{timeout} / 1000";
            }

            // "None" in any letter case maps to False and any other value maps to True. An absent
            // attribute leaves UseSSL unset.
            if(xBlock.GetAttribute("SecureConnection") is string secureConnection) {
                element.Content.Properties["UseSSL"].Value = secureConnection.Equals("None", System.StringComparison.OrdinalIgnoreCase) ? "False" : "True";
            }

            var (mailFrom, isMailFromExpression) = getAttributeOrInArgumentOrNull("From", xBlock, contex, options.ParentResult);
            if(mailFrom != null) {
                element.Content.Properties["MailFrom"].Value = isMailFromExpression ? mailFrom : $"\"{mailFrom}\"";
            }

            var (nameFrom, isNameFromExpression) = getAttributeOrInArgumentOrNull("Name", xBlock, contex, options.ParentResult);
            if(nameFrom != null) {
                element.Content.Properties["NameFrom"].Value = isNameFromExpression ? nameFrom : $"\"{nameFrom}\"";
            }

            var (mailTo, isMailToExpression) = getAttributeOrInArgumentOrNull("To", xBlock, contex, options.ParentResult);
            if(mailTo != null) {
                element.Content.Properties["MailTo"].Value = isMailToExpression ? mailTo : $"\"{mailTo}\"";
            }

            // Subject and Body may contain quotes, so a literal doubles each embedded quote before
            // it is wrapped: Say "hi" becomes "Say ""hi""".
            var (subject, isSubjectExpression) = getAttributeOrInArgumentOrNull("Subject", xBlock, contex, options.ParentResult);
            if(subject != null) {
                element.Content.Properties["Subject"].Value = isSubjectExpression ? subject : $"\"{subject.Replace("\"", "\"\"")}\"";
            }

            var (body, isBodyExpression) = getAttributeOrInArgumentOrNull("Body", xBlock, contex, options.ParentResult);
            if(body != null) {
                element.Content.Properties["Body"].Value = isBodyExpression ? body : $"\"{body.Replace("\"", "\"\"")}\"";
            }

            var (mailToCc, isMailToCcExpression) = getAttributeOrInArgumentOrNull("Cc", xBlock, contex, options.ParentResult);
            if(mailToCc != null) {
                element.Content.Properties["MailToCC"].Value = isMailToCcExpression ? mailToCc : $"\"{mailToCc}\"";
            }

            var (mailToBcc, isMailToBccExpression) = getAttributeOrInArgumentOrNull("Bcc", xBlock, contex, options.ParentResult);
            if(mailToBcc != null) {
                element.Content.Properties["MailToBCC"].Value = isMailToBccExpression ? mailToBcc : $"\"{mailToBcc}\"";
            }

            // A literal file list is read from the nested Files/List element, where each
            // InArgument text is quoted and the parts are joined with ", ". So a.txt and b.pdf
            // give "a.txt", "b.pdf". A missing Files or List element makes the chain null, and the
            // is-pattern then fails. An empty list is stopped by Any before Aggregate, which has
            // no seed and would throw on an empty sequence.
            if(xBlock.FindInChildren("SendMail.Files")?.FindInChildren("List")?
                .FindAllInChildren("InArgument")
                .Select(x => $"\"{x.Element.Value}\"").ToList() is System.Collections.Generic.List<string> list && list.Any() && list.Aggregate((a, b) => $"{a}, {b}") is string filesString)
                    element.Content.Properties["Attachments"].Value = filesString;

            // This step runs after the file list, so a present AttachmentsCollection overwrites
            // Attachments. Swapping the two steps would let the file list win instead.
            var (attachments, isAttachmentsExpression) = getAttributeOrInArgumentOrNull("AttachmentsCollection", xBlock, contex, options.ParentResult);
            if(attachments != null) {
                element.Content.Properties["Attachments"].Value = isAttachmentsExpression ? attachments : $"\"{attachments}\"";
            }

            // IsBodyHtml is copied as raw, unquoted text, and an absent attribute leaves the
            // property unset.
            if(xBlock.GetAttribute("IsBodyHtml") is string isBodyHtml) {
                element.Content.Properties["IsBodyHtml"].Value = isBodyHtml;
            }

            var result = new RuleConvertResult {
                HeadItem = element,
                Parent = options.ParentResult
            };

            _setDisplayName(result, xBlock);

            return result;
        }
    }
}
