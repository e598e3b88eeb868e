/*
 * Converts a UiPath Send Outlook Mail block into a "SendOutlookMailMessage" item. It copies
 * account, recipients, subject and body, then attachments and the HTML flag. A null value leaves a
 * property unset, an expression is copied, and a literal is wrapped in double quotes. Two sources
 * feed Attachments, and the collection, read last, replaces any file list.
 */
#nullable enable

using System.Linq;
using SherpaCore.Models;
using UiPathCnv.Business.UiPath.Models;
using static UiPathCnv.Business.ConvertRules.RuleBase;

namespace UiPathCnv.Business.ConvertRules {
    internal class SendOutlookMailRule : Rule<SendOutlookMailRule> {
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options) {
            _checkIsRuleMatched(xBlock);

            var element = DesignerItem.Create(contex.BlocksPalette, "SendOutlookMailMessage");

            var (accountName, isAccountNameExpression) = getAttributeOrInArgumentOrNull("Account", xBlock, contex, options.ParentResult);
            if(accountName != null) {
                element.Content.Properties["AccountName"].Value = isAccountNameExpression ? accountName : $"\"{accountName}\"";
            }

            var (mailTo, isMailToExpression) = getAttributeOrInArgumentOrNull("To", xBlock, contex, options.ParentResult);
            if(mailTo != null) {
                element.Content.Properties["MailTo"].Value = isMailToExpression ? mailTo : $"\"{mailTo}\"";
            }

            // A literal subject or body is wrapped in double quotes as it stands, with any quotes
            // inside it left unchanged.
            var (mailSubject, isMailSubjectExpression) = getAttributeOrInArgumentOrNull("Subject", xBlock, contex, options.ParentResult);
            if(mailSubject != null) {
                element.Content.Properties["MailSubject"].Value = isMailSubjectExpression ? mailSubject : $"\"{mailSubject}\"";
            }

            var (mailText, isMailTextExpression) = getAttributeOrInArgumentOrNull("Body", xBlock, contex, options.ParentResult);
            if(mailText != null) {
                element.Content.Properties["MailText"].Value = isMailTextExpression ? mailText : $"\"{mailText}\"";
            }

            var (mailToCc, isMailToCcExpression) = getAttributeOrInArgumentOrNull("Cc", xBlock, contex, options.ParentResult);
            if(mailToCc != null) {
                element.Content.Properties["MailToCC"].Value = isMailToCcExpression ? mailToCc : $"\"{mailToCc}\"";
            }

            var (mailToBcc, isMailToBccExpression) = getAttributeOrInArgumentOrNull("Bcc", xBlock, contex, options.ParentResult);
            if(mailToBcc != null) {
                element.Content.Properties["MailToBCC"].Value = isMailToBccExpression ? mailToBcc : $"\"{mailToBcc}\"";
            }

            // Each InArgument text under Files/List is quoted and joined with ", ", so a.txt and
            // b.pdf give "a.txt", "b.pdf". A missing Files or List element yields null and skips
            // the assignment. Any keeps the unseeded Aggregate from running on an empty list.
            if(xBlock.FindInChildren("SendOutlookMail.Files")?.FindInChildren("List")?
                .FindAllInChildren("InArgument")
                .Select(x => $"\"{x.Element.Value}\"").ToList() is System.Collections.Generic.List<string> list && list.Any() && list.Aggregate((a, b) => $"{a}, {b}") is string filesString)
                    element.Content.Properties["Attachments"].Value = filesString;

            // Because this step comes after the file list, a present AttachmentsCollection
            // overwrites whatever the list set.
            var (attachments, isAttachmentsExpression) = getAttributeOrInArgumentOrNull("AttachmentsCollection", xBlock, contex, options.ParentResult);
            if(attachments != null) {
                element.Content.Properties["Attachments"].Value = isAttachmentsExpression ? attachments : $"\"{attachments}\"";
            }

            // IsBodyHtml is copied as raw, unquoted text, and when the attribute is absent the
            // item keeps its default.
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
