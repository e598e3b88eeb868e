/*
 * Converts an Outlook mail-retrieval activity into a GetOutlookMailMessages block. The account,
 * folder and count come from attributes or in-arguments, while the unread and mark-as-read options
 * come only from plain attributes. The converted Messages out-argument becomes Result.
 */
using SherpaCore;
using SherpaCore.Models;

namespace UiPathCnv.Business.ConvertRules
{
    /**
     <ui:GetOutlookMailMessages 
        Account="&quot;user@mail.example&quot;"
        DisplayName="Get Outlook Mail Messages"
        MailFolder="Inbox"
        OnlyUnreadMessages="True"
        Top="3">
      <ui:GetOutlookMailMessages.Messages>[GetMails]</ui:GetOutlookMailMessages.Messages>
    </ui:GetOutlookMailMessages>
     * */
    class GetOutlookMailMessagesRule : Rule<GetOutlookMailMessagesRule>
    {
        protected override RuleConvertResult _convert(UiPath.Models.XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            _checkIsRuleMatched(xBlock);

            var result = new DesignerItem(contex.BlocksPalette, "GetOutlookMailMessages");

            string s;
            bool b;

            //Input
            
            //EmailAdres
            (s, b) = getAttributeOrInArgumentOrNull("Account", xBlock, contex, options.ParentResult);
            if (s != null)
            {
                // When the expression flag is false the value is literal text and gets quoted, so
                // MailFolder="Inbox" is written as "Inbox" with quotes. An expression is kept as
                // written.
                result.Content.Properties["EmailAddress"].Value = b ? s : $"\"{s}\"";
            }

            //MailFolder
            (s, b) = getAttributeOrInArgumentOrNull("MailFolder", xBlock, contex, options.ParentResult);
            if (s != null)
            {
                result.Content.Properties["FolderName"].Value = b ? s : $"\"{s}\"";
            }

            //Top
            if ((s = getAttributeOrInArgumentOrNull("Top", xBlock, contex, options.ParentResult).Item1) != null)
            {
                // Top is a count and is copied without quotes whatever the flag says.
                result.Content.Properties["Count"].Value = s;
            }

            //OnlyUnreadMessages
            if ((s = xBlock.GetAttribute("OnlyUnreadMessages")) != null)
            {
                // Both boolean options are copied as their attribute text, for example True,
                // without parsing.
                result.Content.Properties["OnlyUnread"].Value = s;
            }

            //MarkAsRead
            if ((s = xBlock.GetAttribute("MarkAsRead")) != null)
            {
                result.Content.Properties["SetReaded"].Value = s;
            }

            //Output
            s = xBlock.GetOutArgument("GetOutlookMailMessages.Messages", contex.LangReference).Item1;
            // The Messages reference, [GetMails] in the example, is converted and always written
            // to Result.
            s = convertExpression(s, contex, options.ParentResult);
            result.Content.Properties["Result"].Value = s;

            var ru = new RuleConvertResult()
            {
                HeadItem = result,
                Parent = options.ParentResult
            };
            _setDisplayName(ru, xBlock);
            return ru;
        }

    }
}
