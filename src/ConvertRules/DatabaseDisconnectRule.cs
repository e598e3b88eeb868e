/*
 * Converts a disconnect activity into a DatabaseCloseConnection item whose Connection is the
 * converted connection expression. It derives from Rule directly, so the shared database helpers
 * are not available here.
 */
using SherpaCore.Models;

using UiPathCnv.Business.Sherpa;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules;

internal class DatabaseDisconnectRule : Rule<DatabaseDisconnectRule>
{
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
        _checkIsRuleMatched(xBlock);

        var item = DesignerItem.Create(contex.BlocksPalette, "DatabaseCloseConnection");

        string? connectionRef = xBlock.GetAttribute("DatabaseConnection", true);

        // Without a DatabaseConnection attribute, the in argument
        // DatabaseDisconnect.DatabaseConnection is read in the value language.
        connectionRef ??= xBlock.GetInArgument("DatabaseDisconnect.DatabaseConnection", contex.LangValue).argumentValue;

        var connectionValue = convertExpression(connectionRef, contex, options.ParentResult);

        item.Content.Properties["Connection"].Value = connectionValue;


        var result = new RuleConvertResult
        {
            HeadItem = item,
            Parent = options.ParentResult,
        };

        _setDisplayName(result, xBlock);

        return result;
    }
}
