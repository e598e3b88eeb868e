/*
 * Contract for rules that test whether an XBlock matches and convert it into a RuleConvertResult.
 */
using UiPathCnv.Business.UiPath.Models;
namespace UiPathCnv.Business.ConvertRules;
internal interface IConvertRule
{
    string Name { get; }
    bool IsMatch(XBlock xBlock);
    RuleConvertResult Convert(XBlock xBlock, ConvertContext contex, in OptionalContext options);
    public static string Id { get; }
}
