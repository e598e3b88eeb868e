/*
 * Converts a connect activity into a DatabaseCreateConnection item. The shared helper fills
 * ConnectionString and Provider, and the output connection variable is converted into Connection.
 */
using System.Data.Common;

using SherpaCore.Models;

using UiPathCnv.Business.Sherpa;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules;

internal class DatabaseConnectRule : BaseDatabaseRule<DatabaseConnectRule>
{
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
        _checkIsRuleMatched(xBlock);

        var item = DesignerItem.Create(contex.BlocksPalette, "DatabaseCreateConnection");
        _setCommonProperties(item, xBlock, contex, options.ParentResult);

        // The output connection comes from an attribute or out argument named DatabaseConnection,
        // read in the reference language.
        var connectionRef = xBlock.GetAttributeOrOutArgumentOrNull("DatabaseConnection", contex.LangReference).argumentValue;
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
