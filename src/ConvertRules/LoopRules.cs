/*
 * Converts loop activities into designer loop blocks: an interruptible do-while becomes a While
 * head item, ForEach becomes ForeachList, ForEachRow becomes ForeachRows, and RepeatNumberOfTimesX
 * becomes a For. Each rule builds a result whose HeadItem holds the loop settings. The do-while
 * passes its body to _convertBody. The other three rules convert the body's second child through
 * the rule found for it and pass the loop result as ParentResult, so nested rules can search
 * upward from it. Those three read the loop variable from the body's DelegateInArgument and write
 * it with a "$" prefix.
 */
using System.Web;
using Helpers;
using SherpaCore;
using SherpaCore.Models;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules;

internal class InterruptibleDoWhileRule : LoopRule<InterruptibleDoWhileRule>
{
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex,
        in OptionalContext options)
    {
        _checkIsRuleMatched(xBlock);

        // The result is built before the body and the condition are handled, because both
        // _convertBody and convertExpression take it as the parent result.
        var doWhileResult = new DoWhileConvertResult
        {
            HeadItem = DesignerItem.Create(contex.BlocksPalette, nameof(While)),
            Parent = options.ParentResult,
            IdRef = xBlock.IdRef
        };
        var result = doWhileResult as RuleConvertResult;
        _setDisplayName(result, xBlock);
        _convertVariblesDeclaration(xBlock, contex, result);

        _convertBody(doWhileResult, xBlock, contex);

        // The condition sits in the Name + ".Condition" child, under the element found by
        // contex.LangValue. Its ExpressionText attribute is preferred, and its inner XML is used
        // when that attribute is missing or empty.
        var dowhile = xBlock.FindInChildren(Name + ".Condition").DeepFindInChildren(contex.LangValue);
        var condition = dowhile.GetAttribute("ExpressionText", false);
        if (string.IsNullOrEmpty(condition))
            condition = dowhile.Element.InnerXml();

        // Entities are decoded before conversion, e.g. "a &gt; 0" becomes "a > 0".
        condition = HttpUtility.HtmlDecode(condition);
        doWhileResult.HeadItem.Content.Properties["Condition"].Value =
            RuleBase.convertExpression(condition, contex, result);

        return doWhileResult;
    }
}

internal class ForEachRule : LoopRule<ForEachRule>
{
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex,
        in OptionalContext options)
    {
        _checkIsRuleMatched(xBlock);

        // The body must hold exactly two children: first the ActivityAction.Argument that declares
        // the loop variable, then the activity that forms the loop body, which is converted at
        // index 1.
        var activityArguments = xBlock.FindInChildren("ForEach.Body").DeepFindInChildren("ActivityAction");
        var xActivityChildren = activityArguments.Children.ToList();
        Should.True(() => xActivityChildren.Count == 2);
        Should.True(() => xActivityChildren[0].ActivityName == "ActivityAction.Argument");
        var argument = xActivityChildren[0].DeepFindInChildren("DelegateInArgument");
        // The declared name becomes the Item property, e.g. Name="item" gives "$item".
        var argumentName = argument.Element.Attribute("Name").Value;

        var foreachResult = new ForEachConvertResult
        {
            HeadItem = DesignerItem.Create(contex.BlocksPalette, "ForeachList"),
            Parent = options.ParentResult,
            IdRef = xBlock.IdRef
        };
        var result = foreachResult as RuleConvertResult;
        _setDisplayName(result, xBlock);

        // Values comes from the attribute or from an in-argument; only the value is used and the
        // expression flag is discarded.
        var (val, _) = RuleBase.getAttributeOrInArgumentOrNull("Values", xBlock, contex, options.ParentResult);
        foreachResult.HeadItem.Content.Properties["Items"].Value = val;
        foreachResult.HeadItem.Content.Properties["Item"].Value = $"${argumentName}";
        // The body is converted with this loop result as ParentResult and this rule as ParentRule,
        // and its result is added as the loop's single child.
        var childRule = RuleBase.FindRule(xActivityChildren[1]);
        var childRes =
            childRule.Convert(xActivityChildren[1], contex, options with { ParentResult = foreachResult, ParentRule = this });
        foreachResult.AddResult(childRes);
        return foreachResult;
    }
}

internal class ForEachRowRule : LoopRule<ForEachRowRule>
{
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex,
        in OptionalContext options)
    {
        _checkIsRuleMatched(xBlock);

        // Same two-child layout as ForEach: the argument declaration first, then the body
        // activity.
        var activityArguments = xBlock.FindInChildren("ForEachRow.Body").DeepFindInChildren("ActivityAction");
        var xActivityChildren = activityArguments.Children.ToList();
        Should.True(() => xActivityChildren.Count == 2);
        Should.True(() => xActivityChildren[0].ActivityName == "ActivityAction.Argument");
        var argument = xActivityChildren[0].DeepFindInChildren("DelegateInArgument");
        var argumentName = argument.Element.Attribute("Name").Value;

        var foreachResult = new ForEachRowConvertResult
        {
            HeadItem = DesignerItem.Create(contex.BlocksPalette, "ForeachRows"),
            Parent = options.ParentResult,
            IdRef = xBlock.IdRef
        };
        var result = foreachResult as RuleConvertResult;
        _setDisplayName(result, xBlock);

        // The table comes from the DataTable attribute, else from the ForEachRow.DataTable
        // in-argument. Square brackets are stripped and "$" is added, e.g. "[dtOrders]" becomes
        // "$dtOrders".
        var table = xBlock.GetAttribute("DataTable", false) ??
                    xBlock.GetInArgument("ForEachRow.DataTable", contex.LangValue).Item1;
        table = table.UnwrapSqureBrakets().Item1;
        foreachResult.HeadItem.Content.Properties["Table"].Value = $"${table}";
        foreachResult.HeadItem.Content.Properties["Row"].Value = $"${argumentName}";
        var childRule = RuleBase.FindRule(xActivityChildren[1]);
        var childRes =
            childRule.Convert(xActivityChildren[1], contex,options with { ParentResult = foreachResult, ParentRule = this });
        foreachResult.AddResult(childRes);
        return foreachResult;
    }
}

internal class RepeatNumberOfTimesXRule : LoopRule<RepeatNumberOfTimesXRule>
{
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex,
        in OptionalContext options)
    {
        _checkIsRuleMatched(xBlock);

        // StartAt and NumberOfTimes each come from their attribute, else from the inner XML of the
        // lang-value element inside the matching child element.
        var strStartAt = xBlock.GetAttribute("StartAt", true) ??
                         xBlock.FindInChildren("RepeatNumberOfTimesX.StartAt").DeepFindInChildren(contex.LangValue)
                             .Element.InnerXml();
        var strNumberOfTimesXTimes = xBlock.GetAttribute("NumberOfTimes", true) ??
                                     xBlock.FindInChildren("RepeatNumberOfTimesX.NumberOfTimes")
                                         .DeepFindInChildren(contex.LangValue).Element.InnerXml();

        var activityArguments = xBlock.FindInChildren("RepeatNumberOfTimesX.Body").DeepFindInChildren("ActivityAction");
        var xActivityChildren = activityArguments.Children.ToList();
        Should.True(() => xActivityChildren.Count == 2);
        Should.True(() => xActivityChildren[0].ActivityName == "ActivityAction.Argument");
        var argument = xActivityChildren[0].DeepFindInChildren("DelegateInArgument");
        var argumentName = argument.Element.Attribute("Name").Value;
        var argumentType = argument.GetAttribute("TypeArguments", false);
        // The loop variable must be declared as x:Int32, since it becomes the For Index.
        Should.True(() => argumentType == "x:Int32");


        var repeatNumberOfTimesXResult = new ForConvertResult
        {
            HeadItem = DesignerItem.Create(contex.BlocksPalette, nameof(For)),
            Parent = options.ParentResult,
            IdRef = xBlock.IdRef
        };
        var result = repeatNumberOfTimesXResult as RuleConvertResult;
        _setDisplayName(result, xBlock);

        repeatNumberOfTimesXResult.HeadItem.Content.Properties["StartIndex"].Value =
            RuleBase.convertExpression(strStartAt, contex, result);
        // The end index is the converted count with "+1" appended as text, e.g. a count converting
        // to "n" gives EndIndex "n+1", with Step fixed at "1" and Index set to "$" plus the
        // argument name.
        repeatNumberOfTimesXResult.HeadItem.Content.Properties["EndIndex"].Value =
            RuleBase.convertExpression(strNumberOfTimesXTimes, contex, result) + "+1";
        repeatNumberOfTimesXResult.HeadItem.Content.Properties["Step"].Value = "1";
        repeatNumberOfTimesXResult.HeadItem.Content.Properties["Index"].Value = $"${argumentName}";

        var childRule = RuleBase.FindRule(xActivityChildren[1]);
        var childRes =
            childRule.Convert(xActivityChildren[1], contex,
                options with { ParentResult = repeatNumberOfTimesXResult, ParentRule = this });
        repeatNumberOfTimesXResult.AddResult(childRes);
        return repeatNumberOfTimesXResult;
    }
}
