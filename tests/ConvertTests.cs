/*
 * Converts the Basic project and checks its single root file, Main's block chain, a Log expression
 * and the defaults of two variables.
 */
namespace UiPathCnv.Business.Tests;

public class ConvertTests
{
    [Fact]
    public void ProjectConvertsIntoMainProcessWithItsVariables()
    {
        var conversion = Conversion.Run("Basic");

        Assert.Empty(conversion.Errors);
        // The first folder's own file list must be Main.process alone.
        var rootFiles = conversion.Sherpa["Folders"][0]["Files"];
        Assert.Equal("Main.process", (string)Assert.Single(rootFiles)["Name"]);
        Assert.Equal(["Start", "Log", "Assign", "ReturnOrStop"], conversion.Main.MainLine());
        Assert.Equal("\"Count: \" + $count.ToString", Process.Prop(conversion.Main.Block("Log"), "Value"));
        Assert.Equal("3", conversion.Main.Variable("count"));
        Assert.Equal("\"Ann\"", conversion.Main.Variable("userName"));
    }
}
