/*
 * Maps a Delay activity onto a Delay designer block by filling its Time and Units properties. A
 * duration given as a bracketed value or as an in-argument is converted as an expression and
 * tagged TimeSpan. A literal duration is parsed and reduced to a plain number of seconds or
 * milliseconds. The display name is copied onto the result last.
 */
using SherpaCore;
using SherpaCore.Models;
using System;
using System.Globalization;
using Helpers;

namespace UiPathCnv.Business.ConvertRules
{
    /**
     <ui:Delay Duration="00:00:01" DisplayName="Delay 1s" />
     * */
    internal class DelayRule : Rule<DelayRule>
    {
        protected override RuleConvertResult _convert(UiPath.Models.XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            _checkIsRuleMatched(xBlock);

            string s, units = "Milliseconds";
            var dsg = new DesignerItem(contex.BlocksPalette, "Delay");

            s = xBlock.GetAttribute("Duration");
            // With no Duration attribute, the in argument is used. It is an expression, so it is
            // passed on as a TimeSpan.
            if (s == null)
            {
                s = convertExpression(xBlock.GetInArgument("Delay.Duration", contex.LangValue).Item1, contex, options.ParentResult);
                units = "TimeSpan";
            }
            else
            {
                bool bl;
                (s, bl) = s.UnwrapSqureBrakets();
                // A bracketed Duration is an expression rather than a literal, so it is converted
                // like the in-argument case instead of being parsed.
                if (bl)
                {
                    s = convertExpression(s, contex, options.ParentResult);
                    units = "TimeSpan";
                }
                else
                {
                    var culture = CultureInfo.CurrentCulture;
                    // Three layouts are tried in turn: whole seconds, then three fractional
                    // digits, then seven. Any other text throws and stops the conversion,
                    // including a value with a day part, since hh only covers 0 to 23.
                    if (TimeSpan.TryParseExact(s, @"hh\:mm\:ss", culture, out TimeSpan res))
                    {

                    }
                    else
                        if (TimeSpan.TryParseExact(s, @"hh\:mm\:ss\.fff", culture, out res))
                    {

                    }
                    else
                        if (TimeSpan.TryParseExact(s, @"hh\:mm\:ss\.fffffff", culture, out res))
                    {

                    }
                    else
                        throw new Exception($"Unknown TimeSpan format: {s}");

                    // Only exact multiples above one second become Seconds. 00:00:05 gives 5000 ms
                    // and so "5" Seconds. 00:00:01 gives 1000, which is not above 1000, so it
                    // stays "1000" Milliseconds. 00:00:01.500 stays "1500" Milliseconds.
                    if (res.TotalMilliseconds > 1000 && res.TotalMilliseconds % 1000 == 0)
                    {
                        s = (res.TotalMilliseconds / 1000).ToString();
                        units = "Seconds";
                    }
                    else
                    {
                        s = res.TotalMilliseconds.ToString();
                    }
                }
            }
            dsg.Content.Properties["Time"].Value = s;
            dsg.Content.Properties["Units"].Value = units;

            RuleConvertResult ru = new()
            {
                HeadItem = dsg,
                Parent = options.ParentResult
            };
            _setDisplayName(ru, xBlock);
            return ru;
        }

    }
}
