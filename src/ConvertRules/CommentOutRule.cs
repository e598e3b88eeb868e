using UiPathCnv.Business.Sherpa;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules;

/// <summary>
/// Ignores commented-out activities.
/// </summary>
internal class CommentOutRule : Rule<CommentOutRule>
{
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
        _checkIsRuleMatched(xBlock);

        contex.AddMessageToLog("Skipping Commented Out activity: " + xBlock.IdRef + ".");
        return ToDoConvertResult.Create(xBlock, contex, options, "CommentOut (ignored activites):", ConvertStatusEm.Commented);
    }
}

internal class ContinueRule : Rule<ContinueRule>
{
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
        _checkIsRuleMatched(xBlock);

        // A continue needs a parent result to search from; a missing parent goes to the guard with
        // an ArgumentException.
        Helpers.Should.False(options.ParentResult is null, new ArgumentException(nameof(options.ParentResult)));

        RuleConvertResult parenLoop = options.ParentResult.SearchParent(r => r switch
        {
            LoopConvertResult => true,
            ToDoConvertResult => null,
            _ => false
        });

        if (parenLoop is null)
        {
            var toDoItem = DesignerItem.Create(contex.BlocksPalette, "ToDoBlock");

            toDoItem.Content.DisplayName = "Continue for unknow loop";

            return new ToDoConvertResult(xBlock)
            {
                HeadItem = toDoItem,
                Parent = options.ParentResult,
            };
        }

        var item = DesignerItem.Create(contex.BlocksPalette, "ToDoBlock");

        item.Content.DisplayName = string.IsNullOrEmpty(xBlock.IdRef) ? "Continue with empty IdRef" : xBlock.IdRef;

        return new ContinueConvertResult
        {
            HeadItem = item,
            Parent = options.ParentResult,
        };
    }
}
