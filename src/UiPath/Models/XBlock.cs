/*
 * Wraps a XAML workflow XElement tree as a tree of XBlock records, each linked to its parent and
 * holding its children; the root's parent is a shared sentinel. Create builds the tree
 * recursively, skipping some elements by name and reading IdRef and Name from attributes. The Find
 * methods search either direct children or whole subtrees, by activity local name or by predicate.
 * The argument readers locate an argument node and take the inner XML of its language-specific
 * child, falling back to the node's own inner XML or a Literal value. They HTML-decode the result,
 * pass it through UnwrapSqureBrakets, and report whether it counts as a variable. GetTypeInfo
 * turns a TypeArguments value into a CLR type and a category name.
 */
using Helpers;

using Newtonsoft.Json.Linq;

using static SherpaCore.Models.DiagramProperty;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Linq;

namespace UiPathCnv.Business.UiPath.Models
{
    public record XBlock(XElement Element)
    {
        /// <summary>
        /// Local names of elements that Create skips, so neither they nor their subtrees become
        /// children.
        /// </summary>
        private static readonly IReadOnlyCollection<string> ignoreElements = new[]
        {
            "WorkflowViewStateService.ViewState",
            "TextExpression.NamespacesForImplementation",
            "TextExpression.ReferencesForImplementation",
        };
        /// <summary>
        /// Sentinel parent for the root block built by Create(XDocument); every tree built that way
        /// shares this one instance, and nothing is ever added to its children.
        /// </summary>
        public static readonly XBlock TopmostParent = new XBlock(new XElement("topmost_parent"));

        public XBlock? Parent { get; init; }
        public IEnumerable<XBlock> Children => _Children;
        private readonly IList<XBlock> _Children = new List<XBlock>();

        public string ActivityName => Element.Name.LocalName;
        /// <summary>
        /// True only when the element carried a WorkflowViewState.IdRef attribute.
        /// </summary>
        public bool IsBlock => IdRef is not null;

        public string? IdRef { get; init; }
        public string? Name { get; init; }

        /// <summary>
        /// x:Decimal maps to double and s:String[] to ArrayList; any other value, including null,
        /// falls to the discard arm and yields string with the category Text.
        /// </summary>
        public static TypeInfo GetTypeInfo(in string xType)
        {
            return xType switch
            {
                "x:String" => new(typeof(string), "Text"),
                "x:Int32" => new(typeof(int), "Number"),
                "x:Double" => new(typeof(double), "Number"),
                "x:Decimal" => new(typeof(double), "Number"),
                "x:Boolean" => new(typeof(bool), "Logical"),
                "s:String[]" => new(typeof(ArrayList), "List"),
                "sd:DataTable" => new(typeof(DataTable), "DataTable"),
                _ => new(typeof(string), "Text"),
            };
        }

        /// <summary>
        /// Attributes are matched by local name with SingleOrDefault, so two attributes sharing a
        /// local name in different namespaces would throw.
        /// </summary>
        public static XBlock Create(XElement xElement, XBlock parent)
        {
            var xBlock = new XBlock(xElement)
            {
                IdRef = xElement.Attributes().SingleOrDefault(a => a.Name.LocalName.Equals("WorkflowViewState.IdRef"))?.Value,
                Name = xElement.Attributes().SingleOrDefault(a => a.Name.LocalName.Equals("Name"))?.Value,
                Parent = parent,
            };

            // Filtering uses local names, so a namespace prefix does not affect which elements are
            // skipped.
            foreach (var xChild in xElement.Elements().Where(x => !ignoreElements.Contains(x.Name.LocalName)))
            {
                xBlock._Children.Add(Create(xChild, xBlock));
            }

            return xBlock;
        }

        public static XBlock Create(XDocument xDoc)
        {
            // The first top-level element becomes the root; First throws if the document has no
            // element.
            return Create(xDoc.Elements().First(), TopmostParent);
        }

        /// <summary>
        /// Searches depth-first in pre-order: a child is tested before its descendants, and an
        /// earlier sibling's whole subtree before any later sibling. Returns null when nothing
        /// matches.
        /// </summary>
        public XBlock DeepFindInChildren(Predicate<XBlock> predicate)
        {
            foreach (var child in Children)
            {
                if (predicate(child))
                {
                    return child;
                }
                var recChild = child.DeepFindInChildren(predicate);
                if (recChild is not null)
                {
                    return recChild;
                }
            }

            return null;
        }

        public XBlock DeepFindInChildren(string nodeName)
        {
            return DeepFindInChildren(x => x.ActivityName == nodeName);
        }

        /// <summary>
        /// Tests only direct children and returns the first match in document order, or null.
        /// </summary>
        public XBlock FindInChildren(Predicate<XBlock> predicate)
        {
            foreach (var child in Children)
            {
                if (predicate(child))
                {
                    return child;
                }
            }

            return null;
        }

        public XBlock FindInChildren(string nodeName)
        {
            return FindInChildren(x => x.ActivityName == nodeName);
        }

        /// <summary>
        /// Direct children only; returns an empty list rather than null when nothing matches.
        /// </summary>
        public IEnumerable<XBlock> FindAllInChildren(Predicate<XBlock> predicate)
        {
            var result = new List<XBlock>();
            foreach (var child in Children)
            {
                if (predicate(child))
                {
                    result.Add(child);
                }
            }

            return result;
        }

        public IEnumerable<XBlock> FindAllInChildren(string nodeName)
        {
            return FindAllInChildren(x => x.ActivityName == nodeName);
        }

        public IEnumerable<XBlock> DeepFindAllInChildren(string nodeName)
        {
            return DeepFindAllInChildren(x => x.ActivityName == nodeName);
        }

        /// <summary>
        /// Collects matches in pre-order; a match's own descendants are still searched, so nested
        /// matches all appear.
        /// </summary>
        public IEnumerable<XBlock> DeepFindAllInChildren(Predicate<XBlock> predicate)
        {
            var result = new List<XBlock>();
            foreach (var child in Children)
            {
                if (predicate(child))
                {
                    result.Add(child);
                }
                result.AddRange(child.DeepFindAllInChildren(predicate));
            }

            return result;
        }

        /// <summary>
        /// Brackets are stripped only when both ends are present, and TrimStart/TrimEnd remove
        /// every leading '[' and trailing ']', so "[[x]]" becomes "x".
        /// </summary>
        public string? GetAttribute(string name, in bool isRemoveSquareBrackets = false)
        {
            var result = Element.Attributes().FirstOrDefault(a => a.Name.LocalName.Equals(name))?.Value;

            if (isRemoveSquareBrackets && !String.IsNullOrEmpty(result))
            {
                if (result.StartsWith("[") && result.EndsWith("]"))
                {
                    return result.TrimStart('[').TrimEnd(']');
                }
            }

            return result;
        }

        /// <summary>
        /// A non-blank attribute comes back wrapped in double quotes, e.g. abc becomes "abc".
        /// Otherwise the value is the inner XML of the first descendant whose name is in
        /// Constants.ValueTypes.Types, searched under the child named ActivityName.name (e.g.
        /// Assign.To). Both that child and that descendant must exist, because neither is
        /// null-checked.
        /// </summary>
        public string? GetAttributeOrElementValue(in string name, in bool isRemoveSquareBrackets = false)
        {
            var result = GetAttribute(name, isRemoveSquareBrackets);
            if (string.IsNullOrWhiteSpace(result))
            {
                //The value of that element may only be inside a .<Element> node (meaning its value can be set in the property editor or in a wrapping node)
                var elem = this.FindInChildren($"{this.ActivityName}.{name}");
                var blk = elem.DeepFindInChildren(x => Constants.ValueTypes.Types.Contains(x.ActivityName));

                result = XmlHelper.InnerXml(blk.Element);
            }
            else
            {
                result = $"\"{result}\"";
            }

            return result;
        }

        /// <summary>
        /// Annotation text takes priority; the fallback is the DisplayName of the given block or of
        /// this block, and the result is null when neither is present.
        /// </summary>
        internal string GetAnnotation(in XBlock xBlockForDisplayName = null)
        {
            var res = GetAttribute("Annotation.AnnotationText");

            res ??= (xBlockForDisplayName ?? this).GetAttribute("DisplayName");

            return res;
        }

        /// <summary>
        /// Works on an InArgument block itself or on its parent. langValue names the child holding
        /// the expression. isVariable is true when that child exists or when bracket unwrapping
        /// removed something.
        /// </summary>
        internal (string? argumentValue, bool isVariable, TypeInfo typeInfo) GetInArgument(in string langValue)
        {
            var xInArgument = ActivityName == "InArgument" ? this : FindInChildren("InArgument");
            var argTypeInfo = GetTypeInfo(xInArgument.GetAttribute("TypeArguments"));

            var blockValue = xInArgument.FindInChildren(langValue)?.Element;
            var argumentValue = blockValue is null ? null : XmlHelper.InnerXml(blockValue);
            var isVariable = argumentValue is not null;

            if (argumentValue is null)
            {
                // Without a language child, the InArgument's own inner XML is used as the value.
                argumentValue = XmlHelper.InnerXml(xInArgument.Element);
            }

            // Entities such as &quot; are decoded before bracket unwrapping.
            argumentValue = System.Web.HttpUtility.HtmlDecode(argumentValue);
            (argumentValue, bool squaresWereRemoved) = argumentValue.UnwrapSqureBrakets();
            return (argumentValue, isVariable || squaresWereRemoved, argTypeInfo);
        }

        /// <summary>
        /// The named child must exist, since the result of FindInChildren is dereferenced directly.
        /// </summary>
        internal (string? argumentValue, bool isVariable, TypeInfo typeInfo) GetInArgument(in string argumentName, in string langValue)
        {
            return FindInChildren(argumentName).GetInArgument(langValue);
        }

        /// <summary>
        /// Yields (null, false) when the named child is absent, instead of dereferencing it.
        /// </summary>
        internal (string? argumentValue, bool isVariable) GetInArgumentOrNull(in string argumentName, in string langValue)
        {
            var xChild = FindInChildren(argumentName);
            if (xChild is null)
            {
                return (null, false);
            }
            return xChild.GetInArgumentOrNull(langValue);
        }

        /// <summary>
        /// Unlike GetInArgument, this looks only among the children for InArgument and returns no
        /// type info.
        /// </summary>
        internal (string? argumentValue, bool isVariable) GetInArgumentOrNull(in string langValue)
        {
            var xInArgument = FindInChildren("InArgument");
            if (xInArgument is null)
            {
                return (null, false);
            }

            var argTypeInfo = GetTypeInfo(xInArgument.GetAttribute("TypeArguments"));

            var blockValue = xInArgument.FindInChildren(langValue)?.Element;
            var argumentValue = blockValue is null ? null : XmlHelper.InnerXml(blockValue);
            var isVariable = argumentValue is not null;
            //If in UI is written some static text value
            if (argumentValue is null)
            {
                // The Literal is searched anywhere under the InArgument, not only among its direct
                // children.
                var literal = xInArgument.DeepFindInChildren("Literal");

                //This is a special case with the If variable, which is linked to an InArgument, but does not have a language part, the value is set directly
                //like a value and does not need to pe parsed
                if (literal is null)
                {
                    argumentValue = XmlHelper.InnerXml(xInArgument.Element);
                }
                else
                {
                    // A Literal without a Value attribute ends the call with (null, false),
                    // skipping decoding.
                    argumentValue = literal.GetAttribute("Value");

                    if (argumentValue is null)
                    {
                        return (null, false);
                    }
                }
            }

            argumentValue = System.Web.HttpUtility.HtmlDecode(argumentValue);
            (argumentValue, bool squaresWereRemoved) = argumentValue.UnwrapSqureBrakets();
            return (argumentValue, isVariable || squaresWereRemoved);
        }

        internal (string? argumentValue, bool isVariable, TypeInfo typeInfo) GetOutArgumentOrNull(in string argumentName, in string langReference)
        {
            // A bare name is qualified with this activity's name and retried once; for example,
            // "To" on an Assign block becomes "Assign.To". Only one- or two-part names are
            // expected.
            var block_arg = argumentName.Split(".");

            if (block_arg.Length == 1)
            {
                var aName = $"{ActivityName}.{argumentName}";
                return GetOutArgumentOrNull(aName, langReference);
            }

            Should.True(() => block_arg.Length == 2);

            var xArgument = FindInChildren(argumentName);
            if (xArgument is null)
            {
                // When the property child is missing, the result is (null, false, null).
                return (null, false, null);
            }

            // OutArgument is preferred and InOutArgument is the fallback; one of them must exist,
            // because the result is dereferenced next.
            var outArgument = (xArgument.FindInChildren("OutArgument") ?? xArgument.FindInChildren("InOutArgument"));
            var argTypeInfo = GetTypeInfo(outArgument.GetAttribute("TypeArguments"));

            var blockValue = outArgument.FindInChildren(langReference)?.Element;
            var argumentValue = blockValue is null ? null : XmlHelper.InnerXml(blockValue);
            //If in UI is written some static text value
            if (argumentValue is null)
            {
                argumentValue = XmlHelper.InnerXml(outArgument.Element);
            }

            argumentValue = System.Web.HttpUtility.HtmlDecode(argumentValue);
            var isVariable = false;
            (argumentValue, isVariable) = argumentValue.UnwrapSqureBrakets();

            return (argumentValue, isVariable, argTypeInfo);
        }

        /// <summary>
        /// The attribute is looked up under argumentName exactly as given. When the attribute is
        /// present, typeInfo is null because no TypeArguments are read.
        /// </summary>
        internal (string? argumentValue, bool isVariable, TypeInfo typeInfo) GetAttributeOrOutArgumentOrNull(in string argumentName, in string langReference)
        {
            var argumentValue = GetAttribute(argumentName);
            if (argumentValue is null)
            {
                return GetOutArgumentOrNull(argumentName, langReference);
            }

            argumentValue = System.Web.HttpUtility.HtmlDecode(argumentValue);
            (argumentValue, bool isVariable) = argumentValue.UnwrapSqureBrakets();
            return (argumentValue, isVariable, null);
        }

        /// <summary>
        /// Returns the same three values as GetOutArgumentOrNull, including any nulls.
        /// </summary>
        internal (string? argumentValue, bool isVariable, TypeInfo typeInfo) GetOutArgument(in string argumentName, in string langReference)
        {
            var result = GetOutArgumentOrNull(argumentName, langReference);
            return (result.argumentValue, result.isVariable, result.typeInfo);
        }
    }
}
