/*
 * Converts a send-hotkey UI activity into a PressKeys designer item whose keys value is one quoted
 * string built from the modifiers and the key. Each modifier goes through convertUipKey twice,
 * once in a before form and once in an after form. The after forms are appended in reverse order
 * behind the converted key.
 */
using Helpers;
using SherpaCore.Models;
using System;
using System.Linq;
using UiPathCnv.Business.Models;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    /// <summary>
    /// Attribute that can be placed several times on one field, each time holding one name string.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    class UipNameAttribute : Attribute
    {
        public UipNameAttribute(string uipName)
        {
            Name = uipName;
        }

        public string Name { get; }
    }

    internal class SendHotkeyRule : BaseUiActivityRule<SendHotkeyRule>
    {
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            _checkIsRuleMatched(xBlock);
            DesignerItem designerItem = DesignerItem.Create(contex.BlocksPalette, "PressKeys");
            (string selector, string? processId) = _getSelectorAndProcessID(xBlock, options.ParentResult);
            designerItem.Content.Properties["Selector"].Value = selector;
            if (processId != null)
            {
                designerItem.Content.Properties["ProcessID"].Value = processId;
            }

            string modifiers = xBlock.GetAttribute("KeyModifiers");
            string keyModifiersBefore = string.Empty;
            string keyModifiersAfter = string.Empty;
            // The literal None means no modifiers, so both strings stay empty and only the
            // converted key is sent.
            if (modifiers != "None")
            {
                var inputs = modifiers.Split(',');
                keyModifiersBefore = string.Join("", inputs.Select(m => convertUipKey(m.Trim(), true)));
                // Reversing mirrors the order: for Ctrl, Shift and key A the value reads
                // before(Ctrl), before(Shift), converted A, after(Shift), after(Ctrl).
                keyModifiersAfter = string.Join("", inputs.Select(m => convertUipKey(m.Trim(), false)).Reverse());
            }

            string key = xBlock.GetAttribute("Key");
            key = convertUipKey(key);

            designerItem.Content.Properties["KeysValue"].Value =
                (keyModifiersBefore + key + keyModifiersAfter).WrapWithQuotes();

            _setCommonProperties(designerItem, xBlock, contex, options.ParentResult);

            RuleConvertResult conv = new() { HeadItem = designerItem, Parent = options.ParentResult };

            _setDisplayName(conv, xBlock);
            return conv;
        }

    }
}
