// Stand-in for the designer's model library (SherpaCore), written from this project's callers:
// property names of the blocks that the converter looks up by reflection or by nameof.
namespace SherpaCore;

/// <summary>
/// One nested class per block, holding a constant for each property that only some blocks have.
/// </summary>
public static class PropertiesConstants
{
    public static class MouseClick { public const string WaitTime = nameof(WaitTime); }
    public static class MouseOver { }
    public static class GetUIText { public const string WaitTime = nameof(WaitTime); }
    public static class SetUIText { public const string WaitTime = nameof(WaitTime); }
    public static class PressKeys { public const string WaitTime = nameof(WaitTime); }
    public static class SelectOption { public const string WaitTime = nameof(WaitTime); }
    public static class HighlightElement { }
    public static class While { }
    public static class For { }
    public static class LaunchApp { }
    public static class LaunchBrowser { }
}
