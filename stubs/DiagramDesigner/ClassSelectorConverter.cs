// Plain stand-in for the diagram designer's selector converter (UiPath selector -> designer selector).
// The target's selector syntax is the designer's own, so this stand-in hands the selector on unchanged.
// Written from this project's only caller, RuleBase.convertSelector.
namespace DiagramDesigner;

public class ClassSelectorConverter
{
    public ClassSelectorConverter()
    {
    }

    /// <summary>Returns the UiPath selector as it is; null stays null.</summary>
    public string Convert(string uipSelector)
    {
        return uipSelector;
    }
}
