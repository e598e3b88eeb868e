/*
 * Shared machinery for all conversion rules: a rule registry built by reflection, rule lookup by
 * activity name, and conversion of UiPath values and expressions into the target language. It also
 * covers reading attributes and in/out arguments, setting display names and converting variable
 * declarations. Rules call FindRule and then Convert on child blocks, passing the current result
 * as ParentResult. convertExpression later relies on that parent chain to find enclosing catch and
 * loop scopes.
 */
using ConvertToPS;
using DiagramDesigner;
using Helpers;
using SherpaCore;
using SherpaCore.Models;
using static SherpaCore.Models.DiagramProperty;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    internal abstract class RuleBase : IConvertRule
    {
        protected const string defaultUipTimeout = "30";

        /// <summary>
        /// Built once per type: every non-abstract RuleBase subclass is created through its
        /// parameterless constructor and keyed by Name. Two rules with the same Name make
        /// ToDictionary throw during type initialisation.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, IConvertRule> palette = typeof(RuleBase).Assembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(RuleBase)) && !t.IsAbstract)
                .Select(t => (IConvertRule)Activator.CreateInstance(t))
                .ToDictionary(r => r.Name, r => r);

        /// <summary>
        /// Matches a run of non-digits followed by the final digits, e.g. "$ProcessID12" gives num
        /// "12". A string made only of digits does not match.
        /// </summary>
        protected static readonly Regex endNumRegex = new Regex("[^\\d]+(?<num>\\d+)$", RegexOptions.Compiled);
        /// <summary>
        /// Matches whole tokens made of __ReferenceID followed by digits.
        /// </summary>
        protected static readonly Regex referenceRegex = new Regex(@"\b__ReferenceID\d+\b");

        protected static readonly ClassSelectorConverter selectorConverter = new DiagramDesigner.ClassSelectorConverter();

        protected static readonly ClassMain expressionConverter = new ConvertToPS.ClassMain();

        /// <summary>
        /// A FileNotFoundException from the selector converter yields an empty selector. Any other
        /// exception propagates to the caller.
        /// </summary>
        protected static string convertSelector(in string uipSelector)
        {
            var selector = "";
            try
            {
                selector = selectorConverter.Convert(uipSelector);
            }
            catch (FileNotFoundException)
            {
            }
            return selector;
        }

        public static IConvertRule FindRule(XBlock xBlock)
        {
            if (palette.ContainsKey(xBlock.ActivityName))
            {
                return palette[xBlock.ActivityName];
            }
            var rule = palette.Values.SingleOrDefault(r => r.IsMatch(xBlock));
            if (rule is null)
            {
                return ToDoRule.Instance;
            }
            return rule;
        }

        public abstract RuleConvertResult Convert(XBlock xBlock, ConvertContext contex, in OptionalContext options);

        protected abstract RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options);

        /// <summary>
        /// Produces a variable's type info, converted value and a flag. With a Literal child, the
        /// Value attribute, or else its decoded inner XML, is changed to the declared type.
        /// Otherwise a bracketed Default attribute is translated as an expression, and an
        /// unbracketed one is type-changed. With no Default, the inner XML of the language-specific
        /// child is used. Text values are wrapped in double quotes. An empty outcome becomes the
        /// type's default.
        /// </summary>
        public static (TypeInfo TypeInfo, object Value, bool IsExpression) convertValue(
            in XBlock xVarible, ConvertContext contex, in RuleConvertResult convertResult)
        {
            var typeInfo = XBlock.GetTypeInfo(xVarible.GetAttribute("TypeArguments"));
            var xVaribleLiteral = xVarible.DeepFindInChildren("Literal");
            var isExpression = false;
            var xmlFlag = false;
            IFormatProvider? formatProvider = null;
            object value;
            if (xVaribleLiteral is null)
            {
                string? expression = xVarible.GetAttribute("Default");
                if (expression != null)
                {
                    (expression, var brakets) = expression.UnwrapSqureBrakets();
                    if (brakets)
                    {
                        value = convertExpression(in expression!, in contex, in convertResult);
                    }
                    else
                    {
                        object val = expression;
                        Type outType = typeInfo.Type;
                        value = Helpers.Helper.ChangeType(ref val, ref outType, ref formatProvider);
                        if (typeInfo.Name == "Text")
                        {
                            value = $"\"{value}\"";
                        }
                    }
                }
                else
                {
                    value = xVarible.DeepFindInChildren(contex.LangValue)
                        ?.Element
                        ?.InnerXml(ref xmlFlag);
                    // Falls back to the block's own inner XML, which is only allowed when the
                    // block has no child elements.
                    if (string.IsNullOrEmpty(value?.ToString()))
                    {
                        var xValue = xVarible;
                        Expression<Func<bool>> noChildren = () => xValue.Children.Count() == 0;
                        Should.True(ref noChildren);
                        xmlFlag = false;
                        value = xValue
                            ?.Element
                            ?.InnerXml(ref xmlFlag);
                    }
                    if (value != null)
                    {
                        // HTML entities in the XML text, such as &quot;, are decoded, and square
                        // brackets are removed before translation.
                        var expr = System.Web.HttpUtility.HtmlDecode((string)value);
                        expr = expr.UnwrapSqureBrakets().Item1;
                        value = convertExpression(in expr, in contex, in convertResult);
                    }
                }
            }
            else
            {
                isExpression = true;
                value = xVaribleLiteral.GetAttribute("Value");
                if (value == null)
                {
                    value = System.Web.HttpUtility.HtmlDecode((string)xVaribleLiteral.Element.InnerXml(ref xmlFlag));
                }
                if (!string.IsNullOrEmpty(value?.ToString()))
                {
                    Type outType = typeInfo.Type;
                    value = Helpers.Helper.ChangeType(ref value, ref outType, ref formatProvider);
                    if (typeInfo.Name == "Text")
                    {
                        value = $"\"{value}\"";
                    }
                }
            }
            // Strings get an empty string rather than null, and every other type gets
            // Helper.GetDefaultValue for its type.
            if (string.IsNullOrEmpty(value?.ToString()))
            {
                value = typeInfo.Type == typeof(string)
                    ? string.Empty
                    : Helpers.Helper.GetDefaultValue(typeInfo.Type);
            }

            return (typeInfo, value, isExpression);
        }

        /// <summary>
        /// Translates a UiPath expression by first rewriting catch-exception messages, then adding
        /// the loop variables of the nearest ForEach, ForEachRow and For ancestors to the known
        /// names. The name map is passed to the converter for the context's target language. Names
        /// the converter cannot resolve are logged, and the translated text is still returned.
        /// </summary>
        protected static string convertExpression(
            in string uipExpression,
            in ConvertContext contex,
            in RuleConvertResult convertResult)
        {
            var expr = uipExpression;

            // Inside a catch block the source exception variable's .Message is rewritten to the
            // target exception variable before translation.
            var catchResult = convertResult.SearchParent(p => p is TryCatchRule.CatchConvertResult canchResult && !string.IsNullOrWhiteSpace(canchResult.ExceptionVarName)) as TryCatchRule.CatchConvertResult;
            if (catchResult is not null)
            {
                // For example, with exception variable ex, every ex.Message becomes the catch
                // result's SherpaExceptionVar.
                var exceptVarRef = new Regex(@$"\b({catchResult.ExceptionVarName}.Message)\b");
                expr = exceptVarRef.Replace(expr, catchResult.SherpaExceptionVar);
            }

            var specialNames = new HashSet<string>();

            var foreachConvResult = convertResult.SearchParent(p => p is ForEachConvertResult) as ForEachConvertResult;
            if (foreachConvResult is not null)
            {
                // [1..] drops the first character of the property value, so a value of $item
                // registers the name item.
                var itemField = foreachConvResult.HeadItem.Content.Properties["Item"].Value[1..];
                specialNames.Add(itemField);
            }

            var foreachRowConvResult = convertResult.SearchParent(p => p is ForEachRowConvertResult) as ForEachRowConvertResult;
            if (foreachRowConvResult is not null)
            {
                var itemField = foreachRowConvResult.HeadItem.Content.Properties["Row"].Value[1..];
                specialNames.Add(itemField);
            }

            var forConvResult = convertResult.SearchParent(p => p is ForConvertResult) as ForConvertResult;
            if (forConvResult is not null)
            {
                var indexField = forConvResult.HeadItem.Content.Properties["Index"].Value[1..];
                specialNames.Add(indexField);
            }

            // Each known name maps to itself, and the Union removes duplicates that would
            // otherwise make ToDictionary throw.
            var expressionVars = contex.UiPathVariblesNames.Union(specialNames).ToDictionary(v => v, v => v);
            foreach (var varKeyVal in contex.GetVariblesDic(in convertResult))
            {
                // Only variables that were renamed override the identity mapping.
                if (varKeyVal.Key != varKeyVal.Value)
                {
                    expressionVars[varKeyVal.Key] = varKeyVal.Value;
                }
            }

            var converted = expressionConverter.Convert(expr, expressionVars,
                contex.Lang == ExpressionLangEm.CSharp,
                contex.Lang == ExpressionLangEm.PowerShell,
                out var unknownNames);
            if (unknownNames.Length > 0)
            {
                contex.AddMessageToLog.Invoke($"The expression [{uipExpression}] contains unknow name(s): {string.Join(", ", unknownNames)}");
            }

            return converted;
        }

        /// <summary>
        /// Reads a value that may be written as an attribute or as an InArgument child. A plain
        /// name missing as an attribute is retried in Activity.Name form, e.g. Selector on
        /// BrowserScope becomes BrowserScope.Selector. That dotted form reads the InArgument for
        /// the context language, falling back to an attribute named by its second part. {x:Null}
        /// and empty values give (null, false).
        /// </summary>
        protected static (string? Expression, bool IsExpression) getAttributeOrInArgumentOrNull(
            in string argumentName,
            in XBlock xBlock, in ConvertContext contex,
            in RuleConvertResult parentResult,
            in bool? isConvertExpression = null)
        {
            string? expression;
            bool isExpression = false;
            var block_arg = argumentName.Split('.');
            if (block_arg.Length == 1)
            {
                expression = xBlock.GetAttribute(argumentName);
                if (expression is null)
                {
                    var inArg = $"{xBlock.ActivityName}.{argumentName}";
                    return getAttributeOrInArgumentOrNull(inArg, in xBlock, in contex, in parentResult, in isConvertExpression);
                }
                if (expression == "{x:Null}")
                {
                    return (null, false);
                }

                (expression, isExpression) = expression.UnwrapSqureBrakets();
            }
            else
            {
                Expression<Func<bool>> isTwoParts = () => block_arg.Length == 2;
                Should.True(ref isTwoParts);
                (expression, isExpression) = xBlock.GetInArgumentOrNull(in argumentName, contex.LangValue);
                if (expression is null)
                {
                    expression = xBlock.GetAttribute(block_arg[1]);
                    if (XmlHelper.IsNullOrEmpty(ref expression))
                    {
                        return (null, false);
                    }
                    // The value may exist only as an attribute named like the argument.
                    (expression, isExpression) = expression.UnwrapSqureBrakets();
                }
                else
                {
                    if (expression == "{x:Null}")
                    {
                        return (null, false);
                    }
                }
            }
            // With isConvertExpression null, only bracketed expressions are translated; true
            // forces translation of literals too, and false turns translation off.
            if ((isExpression && (!isConvertExpression.HasValue || isConvertExpression.Value == true)) || isConvertExpression == true)
            {
                expression = convertExpression(in expression!, contex, parentResult);
            }
            return (expression, isExpression);
        }

        /// <summary>
        /// Works like getAttributeOrInArgumentOrNull but reads OutArgument children with the
        /// reference language. A value found as an out argument is always flagged as an expression.
        /// </summary>
        protected static (string? Expression, bool IsExpression) getAttributeOrOutArgumentOrNull(in string argumentName,
            in XBlock xBlock,
            in ConvertContext contex,
            in RuleConvertResult parentResult,
            in bool? isConvertExpression = null)
        {
            string? expression;
            bool isExpression = false;
            var block_arg = argumentName.Split('.');
            if (block_arg.Length == 1)
            {
                expression = xBlock.GetAttribute(argumentName);
                if (expression is null)
                {
                    var inArg = $"{xBlock.ActivityName}.{argumentName}";
                    return getAttributeOrOutArgumentOrNull(inArg, in xBlock, in contex, in parentResult, in isConvertExpression);
                }
                if (expression == "{x:Null}")
                {
                    return (null, false);
                }

                (expression, isExpression) = expression.UnwrapSqureBrakets();
            }
            else
            {
                Expression<Func<bool>> isTwoParts = () => block_arg.Length == 2;
                Should.True(ref isTwoParts);
                (expression, var sqbrackets, var value) = xBlock.GetOutArgumentOrNull(in argumentName, contex.LangReference);
                if (expression is null)
                {
                    expression = xBlock.GetAttribute(block_arg[1]);
                    if (XmlHelper.IsNullOrEmpty(ref expression))
                    {
                        return (null, false);
                    }
                    (expression, isExpression) = expression.UnwrapSqureBrakets();
                }
                else
                {
                    isExpression = true;
                    if (expression == "{x:Null}")
                    {
                        return (null, false);
                    }
                }
            }
            if ((isExpression && (!isConvertExpression.HasValue || isConvertExpression.Value == true)) || isConvertExpression == true)
            {
                expression = convertExpression(in expression!, contex, parentResult);
            }
            return (expression, isExpression);
        }
        /// <summary>
        /// The annotation becomes the display name only when a head item exists, the text is not
        /// blank, and it differs from defaultName, or from the rule Name when no default is given.
        /// </summary>
        protected void _setDisplayName(in RuleConvertResult convertResult, in XBlock xBlock, in string? defaultName = null)
        {
            var displayName = xBlock.GetAnnotation();
            if (convertResult.HeadItem is not null
                && !string.IsNullOrWhiteSpace(displayName) && displayName != (defaultName ?? Name))
            {
                convertResult.HeadItem.Content.DisplayName = displayName;
            }
        }

        /// <summary>
        /// Reads only the attribute, with no argument fallback. A bracketed value is translated,
        /// and an absent attribute returns (null, false).
        /// </summary>
        protected (string? Expression, bool IsExpression) _getAttributeValue(in string attributeName, in XBlock xBlock, in ConvertContext contex, in RuleConvertResult parentResult)
        {
            var exoression = xBlock.GetAttribute(attributeName);
            var isExpression = false;
            if (exoression is not null)
            {
                (exoression, var squreBrakets) = exoression.UnwrapSqureBrakets();
                isExpression = squreBrakets;
                if (isExpression)
                {
                    exoression = convertExpression(in exoression, in contex, in parentResult);
                }
            }
            return (exoression, isExpression);
        }

        /// <summary>
        /// By default a rule matches only when its name is a palette key, so subclasses must
        /// override this to be found by FindRule's IsMatch fallback.
        /// </summary>
        public virtual bool IsMatch(XBlock xBlock) => palette.ContainsKey(xBlock.ActivityName);

        /// <summary>
        /// This name is the palette key, so it must equal the UiPath activity name for direct
        /// lookup in FindRule.
        /// </summary>
        public virtual string Name
        {
            get
            {
                var suffix = "Rule";
                return GetType().Name.TrimEnd(ref suffix, 1);
            }
        }

        /// <summary>
        /// Converts the first child that VariblesRule recognises, using result as its parent, and
        /// discards the returned result. The declaration block is returned, or null when there is
        /// none.
        /// </summary>
        protected XBlock? _convertVariblesDeclaration(XBlock xBlock, ConvertContext contex, in RuleConvertResult result)
        {
            var varDecl = xBlock.FindInChildren(x => VariblesRule.IsRuleMatch(x));
            if (varDecl != null)
            {
                var rule = FindRule(varDecl);
                rule.Convert(varDecl, contex, new OptionalContext
                {
                    ParentResult = result,
                    ParentRule = this
                });
            }
            return varDecl;
        }
    }
}
