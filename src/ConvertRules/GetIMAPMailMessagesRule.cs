/*
 * Converts an IMAP mail-retrieval activity into a GetIMAPMailMessages block. Each setting is read
 * in turn from an attribute or in-argument. Text settings are quoted unless they are flagged as
 * expressions, and numeric ones are copied as they are. The boolean options are taken only from
 * plain attributes and copied as their text. The converted Messages out-argument goes to Result,
 * and the display name is applied last.
 */
using SherpaCore;
using SherpaCore.Models;

namespace UiPathCnv.Business.ConvertRules
{
    /**
     <ui:GetIMAPMailMessages 
        Filter="InboxFolder" 
        Password="hello" 
        MailMessages="[mailMessages]" 
        Top="10"  />
     */
    class GetIMAPMailMessagesRule : Rule<GetIMAPMailMessagesRule>
    {
        protected override RuleConvertResult _convert(UiPath.Models.XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            _checkIsRuleMatched(xBlock);

            var result = new DesignerItem(contex.BlocksPalette, "GetIMAPMailMessages");

            string s;
            bool b;

            //Input
            
            //server
            (s, b) = getAttributeOrInArgumentOrNull("Server", xBlock, contex, options.ParentResult);
            if (s != null)
            {
                // The flag from getAttributeOrInArgumentOrNull chooses the form: when it is true
                // the value is kept as written, and when it is false the value is literal text and
                // gets wrapped in double quotes.
                result.Content.Properties["Server"].Value = b ? s : $"\"{s}\"";
            }
            
            //port
            if ((s = getAttributeOrInArgumentOrNull("Port", xBlock, contex, options.ParentResult).Item1) != null)
            {
                // Port is written unquoted whatever the flag says, so a literal 993 stays a bare
                // number.
                result.Content.Properties["Port"].Value = s;
            }
            
            //username
            (s, b) = getAttributeOrInArgumentOrNull("ClientName", xBlock, contex, options.ParentResult);
            if (s != null)
            {
                result.Content.Properties["Login"].Value = b ? s : $"\"{s}\"";
            }

            //email
            (s, b) = getAttributeOrInArgumentOrNull("Email", xBlock, contex, options.ParentResult);
            if (s != null)
            {
                // Email writes the same Login property as ClientName and is read after it, so when
                // both are present Email's value is kept.
                result.Content.Properties["Login"].Value = b ? s : $"\"{s}\"";
            }
            
            //password
            (s, b) = getAttributeOrInArgumentOrNull("Password", xBlock, contex, options.ParentResult);
            if (s != null)
            {
                result.Content.Properties["Password"].Value = b ? s : $"\"{s}\"";
            }
            
            //timeoutMS
            if ((s = getAttributeOrInArgumentOrNull("TimeoutMS", xBlock, contex, options.ParentResult).Item1) != null)
            {
                // The timeout is passed on as a division expression, so TimeoutMS of 30000 becomes
                // "30000 / 1000", which is a value in seconds.
                result.Content.Properties["Timeout"].Value = s + " / 1000";
            }
            
            //top
            if ((s = getAttributeOrInArgumentOrNull("Top", xBlock, contex, options.ParentResult).Item1) != null)
            {
                // Top is a count and is copied unquoted.
                result.Content.Properties["TopCount"].Value = s;                    
            }

            //MailFolder
            (s, b) = getAttributeOrInArgumentOrNull("MailFolder", xBlock, contex, options.ParentResult);
            if (s != null)
            {
                result.Content.Properties["MailFolder"].Value = b ? s : $"\"{s}\"";
            }

            //SecureConnection
            if ((s = xBlock.GetAttribute("SecureConnection")) != null)
            {
                // SSL is turned off only when SecureConnection is None, in any letter case. Every
                // other value, such as Auto, gives True.
                result.Content.Properties["UseSSL"].Value = s.Equals("None", System.StringComparison.OrdinalIgnoreCase) ? "False" : "True";
            }

            //DeleteMessage
            if ((s = xBlock.GetAttribute("DeleteMessages")) != null)
            {
                // DeleteMessages, OnlyUnreadMessages and MarkAsRead are copied as their attribute
                // text, for example True, with no parsing or quoting.
                result.Content.Properties["DeleteAfter"].Value = s;
            }

            //OnlyUnreadMessages
            if ((s = xBlock.GetAttribute("OnlyUnreadMessages")) != null)
            {
                result.Content.Properties["OnlyUnread"].Value = s;
            }

            //MarkAsRead
            if ((s = xBlock.GetAttribute("MarkAsRead")) != null)
            {
                result.Content.Properties["SetAsRead"].Value = s;
            }

            //Output
            s = xBlock.GetOutArgument("GetIMAPMailMessages.Messages", contex.LangReference).Item1;
            // Unlike the inputs, Result is set unconditionally from the converted Messages
            // reference, such as [mailMessages].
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
