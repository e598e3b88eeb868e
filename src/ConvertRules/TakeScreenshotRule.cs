/*
 * Converts a take-screenshot UI activity into a MakeScreenshot designer item. The file name is not
 * on the block itself. The code scans the SaveImage activities among the children of the block's
 * parent for one whose Image input matches the converted Screenshot output, and takes that
 * activity's FileName. It then adds the delay, the selector and the optional process ID.
 */
using System.Linq;
using SherpaCore.Models;
using UiPathCnv.Business.Models;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    internal class TakeScreenshotRule : BaseUiActivityRule<TakeScreenshotRule>
    {
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            _checkIsRuleMatched(xBlock);
            DesignerItem designerItem = DesignerItem.Create(contex.BlocksPalette, "MakeScreenshot");
            BlockPropertyValue value = xBlock.GetAttributeOrOutArgumentOrNull("Screenshot", contex.LangReference);
            string? content = RuleBase.convertExpression(value.Item1, contex, options.ParentResult);
            var parseRule = xBlock.Parent.FindAllInChildren(p => p.ActivityName == "SaveImage").ToList();
            bool isFileNameSetted = false;
            foreach (var element in parseRule)
            {
                string? contentRuleElement = getAttributeOrInArgumentOrNull("Image", element, contex, options.ParentResult).Expression;
                // The first SaveImage whose Image expression equals the screenshot expression
                // wins, and the loop stops there even if that activity has no FileName.
                if (content == contentRuleElement)
                {

                    var (fileName, isVariable) = getAttributeOrInArgumentOrNull("FileName", element, contex, options.ParentResult);
                    if (fileName != null)
                    {
                        designerItem.Content.Properties["FileName"].Value = isVariable ? fileName : $"\"{fileName}\"";
                        isFileNameSetted = true;
                    }
                    break;
                }
            }
            // With no match, or a match without a file name, the property is left unset and a log
            // line with the block's IdRef asks for manual editing.
            if (isFileNameSetted == false)
            {
                contex.AddMessageToLog($"{xBlock.IdRef}: Property FileName value should be manually changed!");
            }
            string? delayBefore = getAttributeOrInArgumentOrNull("WaitBefore", xBlock, contex, options.ParentResult).Expression;
            if (delayBefore != null)
            {
                // The wait value is divided by 1000 in the output expression, so 500 becomes 500 /
                // 1000.
                designerItem.Content.Properties["DelayBefore"].Value = $"{delayBefore} / 1000";
            }

            (string selector, string? processId) = _getSelectorAndProcessID(xBlock, options.ParentResult);
            designerItem.Content.Properties["Selector"].Value = selector;
            if (processId != null)
            {
                designerItem.Content.Properties["ProcessID"].Value = processId;
            }

            RuleConvertResult conv = new() { HeadItem = designerItem, Parent = options.ParentResult };

            _setDisplayName(conv, xBlock);
            return conv;
        }

    }
}
