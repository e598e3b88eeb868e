/*
 * Manual checks that stop in the debugger. SherpaXmlTest1 checks that two "Start" lookups on a
 * BlocksPalette return separate ToolboxItemSettings. UiPathXmlTest1 passes a false expression to
 * Should.True with ArgumentException as its exception type.
 */
using Helpers;
using SherpaCore;
using SherpaCore.Models;
using System.Diagnostics;
using System.Linq.Expressions;

namespace UiPathCnv.Business.Research;
public class ActualResearch
{
    public static void SherpaXmlTest1(in string mainToolboxXamlFile)
    {
        // Arrange
        BlocksPalette palette = new(in mainToolboxXamlFile, false);

        // Both lookups use the same key, so their display names and Variable3 values should match
        // before either is changed.
        ToolboxItemSettings ts1 = palette["Start"];
        ToolboxItemSettings ts2 = palette["Start"];

        // Assert
        bool b = ts1.DisplayName == ts2.DisplayName;
        Should.True(b);
        b = ts1.Properties["Variable3"].Value == ts2.Properties["Variable3"].Value;
        Should.True(b);

        // Only ts2 is changed, so the checks below hold only if the indexer gives each caller its
        // own object rather than a shared one.
        ts2.DisplayName = "newDisplayName";
        ts2.Properties["Variable3"].Value = "qqq";

        b = ts1.DisplayName == ts2.DisplayName;
        Should.False(b);
        b = ts1.Properties["Variable3"].Value == ts2.Properties["Variable3"].Value;
        Should.False(b);

        Debugger.Break();
    }

    public static void UiPathXmlTest1(string mainToolboxXamlFile, in string uiPathProjectFile)
    {
        // Assert
        int i = 5;
        // With i equal to 5 the expression evaluates to false.
        Expression<Func<bool>> expr = () => i == 1;
        Should.True<ArgumentException>(expr);

        Debugger.Break();
    }
}
