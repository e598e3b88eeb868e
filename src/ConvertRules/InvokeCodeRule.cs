using System;
using System.Collections.Generic;
using Helpers;
using SherpaCore;
using SherpaCore.Models;
using UiPathCnv.Business.Sherpa;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    /// <summary>
    /// Converter for invoke code rule.
    /// </summary>
    internal class InvokeCodeRule : Rule<InvokeCodeRule>
    {
        /*
        <ui:InvokeCode Code="Console.WriteLine(processingResultsToClose[0])" DisplayName="Invoke Code" />
        <ui:InvokeCode Code="Console.WriteLine(AccountNumbers(0))" DisplayName="Invoke Code" />

        <ui:InvokeCode Code="MessageBox.Show(&quot;Test message&quot;)" DisplayName="Invoke Code">
			<ui:InvokeCode.Arguments>
				<InArgument x:TypeArguments="scg:IDictionary(x:String, x:Object)" Key="xlApp">[xlApp]</InArgument>
				<InArgument x:TypeArguments="x:String" Key="uniqueKey">[uiniqueKey]</InArgument>
			</ui:InvokeCode.Arguments>
		</ui:InvokeCode>
         */
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            this._checkIsRuleMatched(xBlock);

            // System.Diagnostics.CSharpCode

            var config = new InvokeCodeJson()
            {
                Code = xBlock.GetAttribute("Code") ?? string.Empty
            };
            var congifInitialized = config.Initialize();

            // Arguments
            var arguments = xBlock.FindInChildren("InvokeCode.Arguments")?.FindAllInChildren("InArgument");

            // Without an InvokeCode.Arguments child the loop is skipped and the code is emitted
            // with no variables.
            if (arguments != null)
            {
                foreach (var argument in arguments)
                {
                    var typeArgument = argument.GetAttribute("TypeArguments");
                    var key = argument.GetAttribute("Key");

                    var (lType, lObject, isConst) = convertValue(argument, contex, options.ParentResult);
                    if (lObject is string value)
                    {
                        // A converted value starting with '$' names a global variable. TrimStart
                        // removes every leading '$', so "$xlApp" is added as xlApp under the
                        // argument's key, as an In argument of the C# type taken from lType.
                        if (value.StartsWith('$'))
                        {
                            // Global Variable
                            congifInitialized.AddVariable(SherpaCore.Models.ExpressionLangEm.CSharp, value.TrimStart('$'), key, "In", lType.GetArgType(SherpaCore.Models.ExpressionLangEm.CSharp));
                            continue;
                        }

                        // Inside an enclosing For result, the argument is bound to that loop's
                        // Index variable, whatever its own value was. With no parent result the
                        // test fails and the case falls through.
                        if (options.ParentResult?.SearchParent(x => x is ForConvertResult) is ForConvertResult forConvertResult)
                        {
                            // ForEach variable
                            var csharpVarName = forConvertResult.HeadItem.Content.Properties["Index"].Value;

                            congifInitialized.AddVariable(SherpaCore.Models.ExpressionLangEm.CSharp, csharpVarName.TrimStart('$'), key, "In", lType.GetArgType(SherpaCore.Models.ExpressionLangEm.CSharp));
                            continue;
                        }
                    }

                    return ToDoConvertResult.Create(xBlock, contex, options, "", Sherpa.ConvertStatusEm.Unconverted);
                }
            }

            var json_result = congifInitialized.Serialize();
            var designerCodeItem = DesignerItem.Create(contex.BlocksPalette, "InvokeCSharpCode");

            // The JSON is wrapped in double quotes as it stands to form the property's string
            // value.
            designerCodeItem.Content.Properties["Configuration"].Value = $"\"{json_result}\"";

            var operationConvertResult = new RuleConvertResult()
            {
                HeadItem = designerCodeItem,
                Parent = options.ParentResult
            };

            _setDisplayName(operationConvertResult, xBlock);
            return operationConvertResult;
        }

    }
}
