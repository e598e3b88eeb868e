using System;
using Helpers;
using SherpaCore;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    /// <summary>
    /// Converter for message box rule.
    /// </summary>
    internal class MessageBoxRule : Rule<MessageBoxRule>
    {
        /*
        <ui:MessageBox Buttons="OK" Caption="Sample Caption" ContinueOnError="{x:Null}" DisplayName="Message Box" Text="Първият cookie е [Cookie[0]].&#xA;Името му е [Cookie[0].Name].&#xA;Стойността му е [Cookie[0].Value].&#xA;Източникът му е [Cookie[0].Source]" />
         */
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            // Rejects any block that is not a MessageBox element.
            this._checkIsRuleMatched(xBlock);

            //MessageBox.Show / MsgBox.Show
            //Range: Text - argument or attribute / Caption - attribute / Buttons - attribute
            //Property: Message / Title / Buttons
            var designerParent = SherpaCore.Models.DesignerItem.Create(contex.BlocksPalette, "MessageBox");

            //Text
            var (text, text_LangType) = getAttributeOrInArgumentOrNull("Text", xBlock, contex, options.ParentResult);
            if (text != null)
            {
                // A literal text is quoted, and its own quotes are doubled. Embedded brackets such as
                // [Cookie[0].Name] stay inside the string and are not evaluated.
                designerParent.Content.Properties["Message"].Value = text_LangType ? text : $"\"{text.Replace("\"", "\"\"")}\"";
            }

            //caption
            var caption = xBlock.GetAttribute("Caption");
            // Caption is read only as an attribute, and a blank or "{x:Null}" caption leaves Title
            // at its default.
            if (!string.IsNullOrWhiteSpace(caption) && caption != "{x:Null}")
            {
                designerParent.Content.Properties["Title"].Value = $"\"{caption.Replace("\"", "\"\"")}\"";
            }

            //Buttons
            var buttons = xBlock.GetAttribute("Buttons");
            if (buttons != "{x:Null}")
            {
                designerParent.Content.Properties["Buttons"].Value = buttons;
            }

            var operationConvertResult = new RuleConvertResult()
            {
                HeadItem = designerParent,
                Parent = options.ParentResult
            };

            // Copies the source DisplayName across.
            _setDisplayName(operationConvertResult, xBlock);
            return operationConvertResult;
        }
    }
}
