/*
 * Records describing conversion results for container blocks (switch, loops, try/catch) and for a
 * few leaf results that carry no members of their own. Each container keeps child results in named
 * sections. Every child comes from RuleConvertResult.toFlatResults and has its Parent set to the
 * container that receives it. VisitAll walks the tree in pre-order: first the container, then its
 * main _Results body, then each extra section, with each child recursing through its own VisitAll.
 */
using System;
using System.Collections.Generic;

namespace UiPathCnv.Business.ConvertRules
{
    using Helpers;
    using SherpaCore;
    using SherpaCore.Models;
    internal record SwitchConvertResult
        : ContainerConvertResult, IEquatable<SwitchConvertResult>
    {
        public const int MaxCases = 5; // Maximum cases we support since we start with 2, with default content.
        /// <summary>
        /// Record equality compares EqualityContract, so results of different kinds are never equal
        /// even when their members match; each record below overrides it for the same reason.
        /// </summary>
        protected override Type EqualityContract => typeof(SwitchConvertResult);

        /// <summary>
        /// Maps a case key to the ordered, flattened child results added under that key.
        /// </summary>
        private readonly Dictionary<string, List<RuleConvertResult>> _casesDic;
        public IEnumerable<string> AllCasesKeys => _casesDic.Keys;
        /// <summary>
        /// Uses the Dictionary indexer, so an unknown key throws KeyNotFoundException instead of
        /// returning an empty sequence.
        /// </summary>
        public IEnumerable<RuleConvertResult> this[string caseKey] => _casesDic[caseKey];
        public void AddToCase(in string caseKey, in RuleConvertResult result)
        {
            // Empty results return before the key check, so adding one never creates a case entry
            // or uses up one of the MaxCases slots.
            if (result is EmptyConvertResult)
                return;
            // Only a new case key counts against MaxCases; adding to an existing case is allowed.
            Should.True(_casesDic.ContainsKey(caseKey) || _casesDic.Count < MaxCases);
            if (!_casesDic.ContainsKey(caseKey))
                _casesDic[caseKey] = new List<RuleConvertResult>();
            // Every item from toFlatResults is appended in order to this case and reparented to
            // the switch. Adding a result that flattens to three items under key "A" grows that
            // case by three.
            foreach (var child in RuleConvertResult.toFlatResults(result))
            {
                child.Parent = this;
                _casesDic[caseKey].Add(child);
            }
        }

        internal override DesignerItem HeadItem { get; init; }

        /// <summary>
        /// Order of visits: the switch itself, then the main body, then each case list in the
        /// dictionary's enumeration order.
        /// </summary>
        internal override void VisitAll(Action<RuleConvertResult> action)
        {
            action(this);
            _Results.ForEach(r => r.VisitAll(action));
            foreach (var caseResults in _casesDic.Values)
                caseResults.ForEach(r => r.VisitAll(action));
        }

        public SwitchConvertResult()
        {
            _casesDic = new Dictionary<string, List<RuleConvertResult>>();
        }
    }

    internal record LoopConvertResult
        : ContainerConvertResult, IEquatable<LoopConvertResult>
    {
        protected override Type EqualityContract => typeof(LoopConvertResult);

        /// <summary>
        /// Loop kinds override this name. It is "Iteration" by default and for While and DoWhile,
        /// "Item" for ForEach and "Row" for ForEachRow.
        /// </summary>
        public virtual string OutIterationConnection => "Iteration";

        internal override DesignerItem HeadItem { get; init; }

        internal override void VisitAll(Action<RuleConvertResult> action)
        {
            action(this);
            _Results.ForEach(r => r.VisitAll(action));
        }
    }

    internal record WhileConvertResult
        : LoopConvertResult, IEquatable<WhileConvertResult>
    {
        protected override Type EqualityContract => typeof(WhileConvertResult);
        public override string OutIterationConnection => "Iteration";
    }

    internal record ForConvertResult
        : LoopConvertResult, IEquatable<ForConvertResult>
    {
        protected override Type EqualityContract => typeof(ForConvertResult);
        public override string OutIterationConnection => "Index"; // Actually an Index when referring to a For Loop.
    }

    internal record DoWhileConvertResult
        : LoopConvertResult, IEquatable<DoWhileConvertResult>
    {
        protected override Type EqualityContract => typeof(DoWhileConvertResult);
        public override string OutIterationConnection => "Iteration";

        /// <summary>
        /// Builds an "IfCondition" item from the palette and assigns it the head item's Condition
        /// value. HeadItem must already be set, or reading its Content throws.
        /// </summary>
        public DesignerItem CreateIfItem(in BlocksPalette blocksPalette)
        {
            var item = DesignerItem.Create(blocksPalette, "IfCondition");
            item.Content.Properties["Condition"].Value = HeadItem.Content.Properties["Condition"].Value;
            return item;
        }
    }

    internal record ForEachConvertResult
        : LoopConvertResult, IEquatable<ForEachConvertResult>
    {
        protected override Type EqualityContract => typeof(ForEachConvertResult);
        public override string OutIterationConnection => "Item";
    }

    internal record ForEachRowConvertResult
        : LoopConvertResult, IEquatable<ForEachRowConvertResult>
    {
        protected override Type EqualityContract => typeof(ForEachRowConvertResult);
        public override string OutIterationConnection => "Row";
    }

    /// <summary>
    /// Continue and Break carry no data; their record type alone marks the statement.
    /// </summary>
    internal record ContinueConvertResult
        : RuleConvertResult, IEquatable<ContinueConvertResult>
    {
        protected override Type EqualityContract => typeof(ContinueConvertResult);
    }

    internal record BreakConvertResult
        : RuleConvertResult, IEquatable<BreakConvertResult>
    {
        protected override Type EqualityContract => typeof(BreakConvertResult);
    }

    internal record TryCatchConvertResult
        : ContainerConvertResult, IEquatable<TryCatchConvertResult>
    {
        protected override Type EqualityContract => typeof(TryCatchConvertResult);

        private readonly List<RuleConvertResult> _Catch;
        public IEnumerable<RuleConvertResult> Catch => _Catch;
        public void AddToCatch(in RuleConvertResult result)
        {
            // Flattened children are appended to the catch section in order, each reparented to
            // this try/catch.
            foreach (var child in RuleConvertResult.toFlatResults(result))
            {
                child.Parent = this;
                _Catch.Add(child);
            }
        }

        private readonly List<RuleConvertResult> _Finally;
        public IEnumerable<RuleConvertResult> Finally => _Finally;
        public void AddToFinally(in RuleConvertResult result)
        {
            // Empty results are dropped, so they never occupy a place in the finally section.
            if (result is EmptyConvertResult)
                return;
            foreach (var child in RuleConvertResult.toFlatResults(result))
            {
                child.Parent = this;
                _Finally.Add(child);
            }
        }

        internal override DesignerItem HeadItem { get; init; }

        /// <summary>
        /// Order of visits: the container itself, then the try body, then the catch children, then
        /// the finally children.
        /// </summary>
        internal override void VisitAll(Action<RuleConvertResult> action)
        {
            action(this);
            _Results.ForEach(r => r.VisitAll(action));
            _Catch.ForEach(r => r.VisitAll(action));
            _Finally.ForEach(r => r.VisitAll(action));
        }

        public TryCatchConvertResult()
        {
            _Catch = new List<RuleConvertResult>();
            _Finally = new List<RuleConvertResult>();
        }
    }

    internal record ThrowConvertResult
        : RuleConvertResult, IEquatable<ThrowConvertResult>
    {
        protected override Type EqualityContract => typeof(ThrowConvertResult);
        /// <summary>
        /// Init-only, so it can be set only in the object initializer that creates the result.
        /// </summary>
        public string ExceptionTypeName { get; init; }
    }

    /// <summary>
    /// Base for conditions whose if-block carries no extra data; the two subclasses below differ
    /// only by type.
    /// </summary>
    internal record TrivialIfResult
        : RuleConvertResult, IEquatable<TrivialIfResult>
    {
        protected override Type EqualityContract => typeof(TrivialIfResult);
    }

    internal record ShouldStopResult
        : TrivialIfResult, IEquatable<ShouldStopResult>
    {
        protected override Type EqualityContract => typeof(ShouldStopResult);
    }

    internal record UiElementExistsResult
        : TrivialIfResult, IEquatable<UiElementExistsResult>
    {
        protected override Type EqualityContract => typeof(UiElementExistsResult);
    }
}
