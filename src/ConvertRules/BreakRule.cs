using System;
using UiPathCnv.Business.UiPath.Models;
using SherpaCore.Models;
using static SherpaCore.Models.DiagramProperty;
 

namespace UiPathCnv.Business.ConvertRules
{
    class BreakRule :
       Rule<BreakRule>
    {
        protected override RuleConvertResult _convert
            (XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            _checkIsRuleMatched(xBlock);

            //遷移先の親ステートを探す。
            Helpers.Should.False(options.ParentResult is null, new ArgumentException("ParentResult"));
            RuleConvertResult loopResult = options
                .ParentResult.SearchParent(r =>
                r switch
                { 
                    LoopConvertResult => true,
                    ToDoConvertResult => null,
                    _ => false                    
                });


            if (loopResult is null)
            {
                //ループが見つからない場合はToDoに
                var todo = DesignerItem.Create(contex.BlocksPalette, "ToDoBlock");
                todo.Content.DisplayName = "Break for unknow loop";
                return new ToDoConvertResult(xBlock)
                {
                    HeadItem = todo,
                    Parent = options.ParentResult
                };
            }
            

            // The loop is only checked for presence; the break itself carries a blank item.
            return new 
                BreakConvertResult { HeadItem = DesignerItem.CreateBlank(), Parent= options.ParentResult };
        }

    }

}
