using System;
using System.Collections.Generic;
using System.Linq;

using SherpaCore.Models;

using UiPathCnv.Business.Sherpa;

namespace UiPathCnv.Business.ConvertRules
{
  /// <summary>
  /// Bazna klasa za konvertovani rezultat.
  /// </summary>
  public record RuleConvertResult
  {
    /// <summary>
    /// Set by the container the result is added to, overwriting any value given at creation.
    /// </summary>
    internal RuleConvertResult? Parent { get; set; }

    /// <summary>
    /// IdRef atribut igrorisonog elementa u xaml-u.
    /// </summary>
    internal string IdRef { get; init; } = null!;

    /// <summary>
    /// Status konverzije.
    /// </summary>
    internal ConvertStatusEm Status { get; init; } = ConvertStatusEm.Ok;

    /// <summary>
    /// Ime konvertujuceg pravila, bez sufiksa ConvertResult.
    /// </summary>
    internal string Name => GetType().Name.TrimEnd("ConvertResult");
    internal string NameHeadItem => HeadItem?.Content?.InternalName!;

    /// <summary>
    /// Prvi element u Sherpa desajneru ili, kod istog konvertera ima input argumente.
    /// </summary>
    /// <remarks><inheritdoc cref="RuleConvertResult"/></remarks>
    internal virtual DesignerItem HeadItem { get; init; } = null!;
    internal string? FlowStepReference { get; init; }

    /// <summary>
    /// SherpaFolder
    /// </summary>
    /// <remarks><inheritdoc cref="RuleConvertResult"/></remarks>
    internal SherpaFolderInfo SherpaFolder { get; init; } = null!;

    internal virtual void VisitAll(Action<RuleConvertResult> action) => action(this);


    /// <summary>
    /// Traži u parentima prvi čiji bul uslov je zadovoljen, prekida ako uslov nema vrednost.
    /// </summary>
    /// <param name="predicate">Uslov zadovoljenja</param>
    /// <returns></returns>
    internal RuleConvertResult? SearchParent(in Func<RuleConvertResult, bool?> predicate)
    {
      // The check starts with this result itself; a null answer ends the search without climbing
      // further.
      var matched = predicate(this);

      if (matched is null)
      {
        return null;
      }

      if (matched == true)
      {
        return this;
      }

      return Parent?.SearchParent(in predicate);
    }

    internal int GetParentDeepness()
    {
      return _getParentDeepness(this);
    }

    /// <summary>
    /// Counts this result as well: a result with no parent gives 1, its child gives 2.
    /// </summary>
    protected static int _getParentDeepness(RuleConvertResult result, int deepness = 0) => result is null ? deepness : _getParentDeepness(result.Parent!, deepness + 1);

    /// <summary>
    /// Sequences, nested ones included, are dissolved into their steps; other containers stay as
    /// one item, and empty results are dropped.
    /// </summary>
    protected static IEnumerable<RuleConvertResult> toFlatResults(in RuleConvertResult result)
    {
      List<RuleConvertResult> results = new ();

      if (result is SequenceConvertResult container)
      {
        // Ove za tabelu DataFilter ne daju resultat
        foreach (var item in container.Results.Where(r => r is not EmptyConvertResult))
        {
          var toAdd = toFlatResults(item).ToList();
          if (toAdd.Count > 0)
          {
            results.AddRange(toAdd);
          }
        }
      }
      else
      {
        if (result is not EmptyConvertResult)
        {
          results.Add(result);
        }
      }

      return results;
    }
  }


  /// <summary>
  /// Prazan rezultat konvertovanja.
  /// </summary>
  internal record EmptyConvertResult : RuleConvertResult
  {
    public static readonly EmptyConvertResult Instance = new ();
    private EmptyConvertResult() { }
  }

  /// <summary>
  /// Container bazna klasa za uspesno konvertovanje
  /// </summary>
  internal abstract record ContainerConvertResult : RuleConvertResult
  {
    protected readonly List<RuleConvertResult> _Results = new ();

    public IEnumerable<RuleConvertResult> Results => _Results;

    /// <summary>
    /// Items are flattened before adding, so a sequence added here never ends up nested in this
    /// list.
    /// </summary>
    public virtual void AddResult(in RuleConvertResult result)
    {
      if (result is not EmptyConvertResult)
      {
        foreach (var innerResult in toFlatResults(in result))
        {
          innerResult.Parent = this;
          // UiPath ima prazne sekvence koje nemaju flow step
          if (_Results.Count == 0
              && this is SequenceConvertResult
              && FlowStepReference is not null)
          {
            _Results.Add(innerResult with { FlowStepReference = FlowStepReference });
          }
          else
          {
            _Results.Add(innerResult);
          }
        }
      }
    }

    /// <summary>
    /// A container's head is its first step's head; on an empty container First() throws.
    /// </summary>
    internal override DesignerItem HeadItem => _Results.First().HeadItem;
  }

  internal record SequenceConvertResult : ContainerConvertResult
  {
    /// <summary>
    /// Visits only the steps, not the sequence itself.
    /// </summary>
    internal override void VisitAll(Action<RuleConvertResult> action) => _Results.ForEach(r => r.VisitAll(action));
  }

  internal record IfConvertResult : ContainerConvertResult
  {
    private readonly List<RuleConvertResult> _Else = new ();
    public IEnumerable<RuleConvertResult> Else => _Else;

    public void AddToElse(in RuleConvertResult result)
    {
      if (result is not EmptyConvertResult)
      {
        foreach (var innerResult in toFlatResults(in result))
        {
          innerResult.Parent = this;
          _Else.Add(innerResult);
        }
      }
    }

    /// <summary>
    /// Unlike other containers, an If keeps its own head item instead of its first step's.
    /// </summary>
    internal override DesignerItem HeadItem { get; init; } = null!;

    internal override void VisitAll(Action<RuleConvertResult> action)
    {
      action(this);
      _Results.ForEach(r => r.VisitAll(action));
      _Else.ForEach(r => r.VisitAll(action));
    }

    /// <summary>
    /// True only when the condition is literally $True.
    /// </summary>
    internal bool IsAllwaysTrue => HeadItem.Content.Properties["Condition"].Value == "$True";
  }
}
