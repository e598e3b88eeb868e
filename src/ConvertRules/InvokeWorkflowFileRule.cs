/*
 * Converts a UiPath InvokeWorkflowFile activity into a sequence of Sherpa items. The sequence
 * holds Assign blocks that copy call arguments into the invoked workflow's variables, then a
 * ProcessContainer that points at the converted workflow, then Assign blocks that copy outputs
 * back. The invoked XAML file is converted at most once per context, and later invocations of the
 * same path reuse the cached WorkflowConvertResult and only get a new container. Call arguments
 * are read, and their expressions converted in the caller's scope, before the workflow is
 * converted. The workflow's declared arguments become context variables, which the binding step
 * matches to call arguments by UiPath name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using UiPathCnv.Business.Sherpa;
using UiPathCnv.Business.UiPath.Models;
using SherpaModels = SherpaCore.Models;

namespace UiPathCnv.Business.ConvertRules;

/// <summary>
/// Pairs a declared workflow argument's direction with the context variable created for it; binding
/// later matches it to call arguments by that variable's UipName.
/// </summary>
internal record WorkflowArgument(ArgumentDirectionEm Direction, SherpaVarible SherpaVar);
internal class InvokeWorkflowFileRule : Rule<InvokeWorkflowFileRule>
{
    /// <summary>
    /// Matches a member Type such as "InArgument(x:String)", capturing the direction keyword and
    /// the inner type text "x:String".
    /// </summary>
    private static readonly Regex argumentRegex = new Regex(@"^\s*(?<direction>(InArgument|OutArgument|InOutArgument))\((?<type>.+)\)\s*$");
    /// <summary>
    /// Matches a plain type such as "x:String"; members of this form are ordinary properties rather
    /// than arguments, and they are skipped without a log entry.
    /// </summary>
    private static readonly Regex argumentPropertyRegex = new Regex(@"^\s*(?<type>x:.+)\s*$");
    /// <summary>
    /// One argument as written at the call site: the UiPath key, its direction and type, whether
    /// Value holds an expression, and the value text after bracket unwrapping and any expression
    /// conversion.
    /// </summary>
    private record TheCallArgument(string UipName, ArgumentDirectionEm Direction, SherpaModels.DiagramProperty.TypeInfo Type, bool IsExpression, string Value);
    /// <summary>
    /// Looks the workflow up by its path combined with the UiPath project folder; that combined
    /// path is both the cache key and the file that is loaded. Returns a new ProcessConvertResult
    /// whose Root is the workflow result and whose Parent is parentResult.
    /// </summary>
    private ProcessConvertResult _convertWorkflow(in string workflowFileName, ConvertContext contex, in RuleConvertResult parentResult)
    {
        string uipnFilePath = Path.Combine(contex.UiPathProjectFolder, workflowFileName);

        WorkflowConvertResult? workflowResult = contex.GetWorkflow(uipnFilePath);

        string? workflowName = null;

        SherpaModels.DesignerItem containerBox;
        if (workflowResult != null)
        {
            workflowName = workflowResult.WorkflowName;
        }
        else
        {
            XDocument workflow = XDocument.Load(uipnFilePath);
            XBlock xWorkflow = XBlock.Create(workflow);

            Helpers.Should.True(() => xWorkflow.ActivityName == "Activity");

            // New workflows take the next number; for "Main.xaml" numbered 3 the requested name is
            // "WF3 Main", which is passed to GetNameForNewProcess to obtain the final process
            // name.
            int workflowNumber = contex.GetLastWorkflowNumber() + 1;
            workflowName = Path.GetFileNameWithoutExtension(workflowFileName);
            workflowName = contex.GetNameForNewProcess($"WF{workflowNumber} {workflowName}");

            List<WorkflowArgument> argumentsResult = new();

            workflowResult = new WorkflowConvertResult { UipFilePath = uipnFilePath, Number = workflowNumber, WorkflowName = workflowName, Arguments = argumentsResult };
            // The workflow is registered before its body is converted, so a nested invoke of the
            // same file during the conversion below finds it through GetWorkflow instead of
            // loading it again.
            contex.AddWorkflow(workflowResult.UipFilePath, workflowResult);

            XBlock? xMembers = xWorkflow.FindInChildren("Members");
            if (xMembers != null)
            {
                foreach (XBlock xProperty in xMembers.FindAllInChildren("Property"))
                {
                    string argName = xProperty.GetAttribute("Name");
                    string argNameTypeValue = xProperty.GetAttribute("Type");
                    Match match = argumentRegex.Match(argNameTypeValue);
                    if (match.Success)
                    {
                        string direction = match.Groups["direction"].Value;
                        ArgumentDirectionEm directionResult = Helpers.EnumTools.ToEnum<ArgumentDirectionEm>(direction);
                        string theType = match.Groups["type"].Value;
                        var typeResult = XBlock.GetTypeInfo(theType);
                        // Each argument becomes a context variable of this workflow with no
                        // initial value; argumentsResult is the list already stored in
                        // workflowResult.Arguments, so adding here fills the cached result.
                        SherpaVarible svar = contex.AddUiPathVarible(argName, typeResult, null, workflowResult);
                        WorkflowArgument argument = new WorkflowArgument(directionResult, svar);
                        argumentsResult.Add(argument);
                    }
                    else
                    {
                        match = argumentPropertyRegex.Match(argNameTypeValue);
                        if (!match.Success)
                        {
                            contex.AddMessageToLog($"{uipnFilePath}: unknow Workflow argument type syntax: {argNameTypeValue}");
                            // Besides the log entry, an unrecognised type records an Unconverted
                            // placeholder on the workflow result, and the remaining members are
                            // still processed.
                            workflowResult.AddResult(ToDoConvertResult.Create(xWorkflow, contex, new OptionalContext(), "", ConvertStatusEm.Unconverted));
                        }
                    }
                }
            }
            // The body is the Sequence child if there is one, otherwise the first child that is a
            // block, whatever its activity.
            XBlock? xSequence = xWorkflow.FindInChildren("Sequence");
            if (xSequence == null)
            {
                xSequence = xWorkflow.FindInChildren(x => x.IsBlock);
            }
            IConvertRule rule = FindRule(xSequence);
            RuleConvertResult result = rule.Convert(xSequence, contex, new OptionalContext { ParentResult = workflowResult, ParentRule = this });
            // Workflow variables other than its arguments, compared by UipName, get initialising
            // Assign items, and these are added to the workflow result before the body.
            IEnumerable<SherpaVarible> svars = contex.GetWorkflowVaribles(workflowResult.WorkflowName);
            List<string> argumentsNames = argumentsResult.Select(a => a.SherpaVar.UipName).ToList();
            svars = svars.Where(v => !argumentsNames.Contains(v.UipName));
            if (svars.Count() > 0)
            {
                int i = 0;
                SherpaModels.DesignerItem assign = null;
                foreach (var sv in svars)
                {
                    // Each Assign item holds up to ten Variable/Expression slots numbered from 1;
                    // with 23 variables a new item starts at the 1st, 11th and 21st, giving items
                    // with 10, 10 and 3 slots.
                    if (i % 10 == 0)
                    {
                        assign = SherpaModels.DesignerItem.Create(contex.BlocksPalette, "Assign");
                        workflowResult.AddResult(new RuleConvertResult { HeadItem = assign });
                        i = 0;
                    }
                    ++i;
                    assign.Content.Properties[$"Variable{i}"].Value = "$" + sv.Name;
                    // A variable with no value keeps only its Variable slot; a bool value is
                    // written as "$True" or "$False", since bool.ToString yields those.
                    if (sv.Value != null)
                    {
                        var value = sv.Value;
                        if (value is bool)
                        {
                            value = $"${value}";
                        }
                        else if (value is string sval && String.IsNullOrWhiteSpace(sval))
                        {
                            value = sval.WrapWithQuotes();
                        }
                        assign.Content.Properties[$"Expression{i}"].Value = value.ToString();
                    }
                }
            }

            // A process result is unwrapped, so its Root, not the result itself, becomes the
            // workflow's content.
            if (result is ProcessConvertResult processResult)
            {
                workflowResult.AddResult(processResult.Root);
            }
            else
            {
                workflowResult.AddResult(result);
            }
        }

        // A fresh container is built on every call, cache hits included, and it names the diagram
        // with the workflow name in double quotes.
        containerBox = SherpaModels.DesignerItem.Create(contex.BlocksPalette, "ProcessContainer");
        containerBox.Content.Properties["DiagramName"].Value = $"\"{workflowName}\"";

        ProcessConvertResult processResult_2 = new ProcessConvertResult { HeadItem = containerBox, ProcessName = workflowName, Root = workflowResult, Parent = parentResult };
        return processResult_2;
    }

    /// <summary>
    /// Reads the call's file name and arguments, converts the target workflow, then fills a
    /// sequence with input assignments, the workflow container and output assignments, in that
    /// order.
    /// </summary>
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
        _checkIsRuleMatched(xBlock);

        string unSafe = xBlock.GetAttribute("UnSafe");

        (string? workflowFileName, bool isExpressionFileName) = getAttributeOrInArgumentOrNull("WorkflowFileName", ref xBlock, ref contex, options.ParentResult);
        // The file name has to be present and not an expression, since it is combined into the
        // file path that is loaded.
        Helpers.Should.False(() => isExpressionFileName || workflowFileName == null);

        XBlock? xArguments = xBlock.FindInChildren("InvokeWorkflowFile.Arguments");

        List<TheCallArgument> theCallArgs = new List<TheCallArgument>();
        if (xArguments != null)
        {
            foreach (XBlock xArg in xArguments.Children)
            {
                if (xArg.ActivityName == "Dictionary")
                {
                    continue;
                }
                // The child element's name is the direction; InArgument, OutArgument and
                // InOutArgument map to the enum, and any other name fails the check below.
                ArgumentDirectionEm? direction = Helpers.EnumTools.ToEnumOrNull<ArgumentDirectionEm>(xArg.ActivityName);
                Helpers.Should.False(!direction.HasValue, $"{xBlock.IdRef} ({workflowFileName}): unknow argument direction - '{xArg.ActivityName}'.");
                string key = xArg.GetAttribute("Key");
                string typeArguments = xArg.GetAttribute("TypeArguments");
                SherpaCore.Models.DiagramProperty.TypeInfo argumentType = XBlock.GetTypeInfo(typeArguments);

                string? theValue;
                // Out and InOut values are taken from the language reference child and In values
                // from the language value child; without that child the argument element's own
                // inner XML is used.
                if (direction != ArgumentDirectionEm.InArgument) //Out or InOut
                {
                    theValue = xArg.FindInChildren(contex.LangReference)?.Element?.Let(ele => Helpers.XmlHelper.InnerXml(ele)) ??
                                xArg?.Element?.Let(ele => Helpers.XmlHelper.InnerXml(ele));
                }
                else
                {
                    theValue = xArg.FindInChildren(contex.LangValue)?.Element?.Let(ele => Helpers.XmlHelper.InnerXml(ele)) ??
                               xArg?.Element?.Let(ele => Helpers.XmlHelper.InnerXml(ele));
                }

                string? theValueToUse = theValue;
                bool isExpression = false;
                // The flag returned by UnwrapSqureBrakets marks the value as an expression; a null
                // value stays null and counts as a literal.
                if (theValue != null)
                {
                    (theValueToUse, isExpression) = theValue.UnwrapSqureBrakets();
                    // What the language element holds is an expression, with or without brackets.
                    isExpression |= xArg.FindInChildren(direction != ArgumentDirectionEm.InArgument ? contex.LangReference : contex.LangValue) is not null;
                    if (isExpression) //if 'theValue' is not expression there is no need to do anything
                    {
                        theValueToUse = convertExpression(theValueToUse, contex, options.ParentResult);
                    }
                }

                theCallArgs.Add(new TheCallArgument(key, direction.Value, argumentType, isExpression, theValueToUse));
            }
        }

        // The sequence is the parent of both the assignments and the workflow container, and it is
        // what the caller receives.
        SequenceConvertResult result = new SequenceConvertResult
        {
            IdRef = xBlock.IdRef,
            Parent = options.ParentResult
        };
        ProcessConvertResult processResult = _convertWorkflow(workflowFileName, contex, result);
        WorkflowConvertResult workflowResult = (WorkflowConvertResult)processResult.Root;

        // Inputs are assigned before the container and outputs are copied after it; InOut
        // arguments take part in both passes.
        _fillArguments(result, workflowResult, workflowResult.Arguments.Where(a => a.Direction == ArgumentDirectionEm.InArgument || a.Direction == ArgumentDirectionEm.InOutArgument), theCallArgs);
        result.AddResult(processResult);
        _fillArguments(result, workflowResult, workflowResult.Arguments.Where(a => a.Direction == ArgumentDirectionEm.OutArgument || a.Direction == ArgumentDirectionEm.InOutArgument), theCallArgs, false);

        return result;

        // With isInter true, each slot assigns the call value to "$var" in the workflow; with
        // false the sides swap, so the caller's value receives "$var". The parameters shadow the
        // outer locals, while xBlock and contex come from the enclosing method.
        void _fillArguments(in SequenceConvertResult result, in WorkflowConvertResult workflowResult, in IEnumerable<WorkflowArgument> arguments, in IEnumerable<TheCallArgument> theCallArgs, in bool isInter = true)
        {
            SherpaModels.DesignerItem? assign = null;
            RuleConvertResult? assignResult = null;
            int i = 0;
            foreach (WorkflowArgument argument in arguments)
            {
                SherpaVarible sherpaVarible = argument.SherpaVar;
                // A declared argument with no matching call key is logged and left unassigned;
                // call keys with no declared argument are ignored.
                TheCallArgument? theCallArg = theCallArgs.FirstOrDefault(a => a.UipName == sherpaVarible.UipName);
                if (theCallArg == null)
                {
                    contex.AddMessageToLog($"{xBlock.IdRef} ({workflowResult.UipFilePath}): cannot bind Workflow argument: {sherpaVarible.UipName}");
                    continue;
                }
                if (!isInter && argument.Direction == ArgumentDirectionEm.InOutArgument && !theCallArg.IsExpression)
                {
                    continue; //skip this. In that case value is variable
                }
                // Same ten-slot batching as the variable initialisation, counted separately for
                // each pass.
                if (i % 10 == 0)
                {
                    assign = SherpaModels.DesignerItem.Create(contex.BlocksPalette, "Assign");
                    assignResult = new RuleConvertResult { HeadItem = assign, Parent = result };
                    result.AddResult(assignResult);
                    i = 0;
                }
                ++i;
                string lhs = "$" + sherpaVarible.Name;
                string? rhs = null;
                if (theCallArg.Value != null)
                {
                    // An expression value was already converted in the caller's scope.
                    rhs = theCallArg.Value;
                    // A text literal is quoted, as RuleBase.convertValue quotes it.
                    if (!theCallArg.IsExpression && theCallArg.Type.Name == "Text")
                    {
                        rhs = rhs.WrapWithQuotes();
                    }
                }
                // For a variable named "total" bound to call value "res", the output pass writes
                // Variable "res" and Expression "$total".
                if (!isInter)
                {
                    (lhs, rhs) = (rhs, lhs);
                }
                // After the swap lhs is the call value, so an output bound to nothing fails here;
                // in the input pass lhs is always "$" plus the name.
                Helpers.Should.True(() => lhs != null);

                assign.Content.Properties[$"Variable{i}"].Value = lhs;
                // A null value leaves the Expression slot unset for that variable.
                if (rhs != null)
                {
                    assign.Content.Properties[$"Expression{i}"].Value = rhs;
                }
            }
        }
    }
}
