/*
 * Converts a UiPath TryCatch block into a Sherpa try/catch container result. The finally body and
 * each catch are converted first, then the single try child, each through the rule found for that
 * child. When no catch has a body, the container is dropped and a sequence of the try steps
 * followed by the finally is returned instead. Otherwise only the first usable catch's steps fill
 * the catch branch, and every further catch becomes a to-do item.
 */
using Helpers;

using SherpaCore.Models;

using UiPathCnv.Business.Sherpa;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules;

internal class TryCatchRule : Rule<TryCatchRule>
{
  protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
  {
    _checkIsRuleMatched(xBlock);

    var tryCatch = new TryCatchConvertResult()
    {
      HeadItem = DesignerItem.Create(contex.BlocksPalette, "TryCatchContainer", default),
      Parent = options.ParentResult,
      IdRef = xBlock.IdRef
    };

    _setDisplayName(tryCatch, xBlock);

    RuleConvertResult? fin = null;

    XBlock? xFin = xBlock.FindInChildren("TryCatch.Finally");
    if (xFin is not null)
    {
      // A finally with exactly one child is converted by that child's rule, with the container as
      // ParentResult. With zero or several children, the whole finally block becomes one to-do
      // result instead.
      fin = xFin.Children.Count() != 1 ? ToDoConvertResult.Create(xFin, contex, options) :
                                RuleBase.FindRule(xFin.Children.First()).Convert(xFin.Children.First(),
                                                                                              contex,
                                                                                              options with
                                                                                              {
                                                                                                ParentResult = tryCatch,
                                                                                                ParentRule = this
                                                                                              });

      tryCatch.AddToFinally(fin);

    }

    List<CatchConvertResult> Catches = new ();

    XBlock? xCatches = xBlock.FindInChildren("TryCatch.Catches");
    if (xCatches is not null)
    {
      foreach (var @catch in xCatches.FindAllInChildren("Catch"))
      {
        var oneCatch = _catchConvert(@catch, contex, tryCatch);

        // A catch whose body is empty comes back null from _catchConvert and is left out, so
        // Catches.Count is the number of usable catches.
        if (oneCatch is not null)
        {
          Catches.Add(oneCatch);
        }
      }
    }

    XBlock xTry = xBlock.FindInChildren("TryCatch.Try");

    // The try body must hold exactly one child activity, and only that child is converted.
    Should.True(() => xTry.Children.Count() == 1);

    tryCatch.AddResult(RuleBase.FindRule(xTry.Children.First()).Convert(xTry.Children.First(),
                                                                         contex,
                                                                         options with
                                                                         {
                                                                           ParentResult = tryCatch,
                                                                           ParentRule = this
                                                                         }));

    // With a usable catch, the try branch gets a closing stop step unless its last step already
    // throws or is a ReturnOrStop.
    if (Catches.Count > 0 && tryCatch.Results.Last() is not ThrowConvertResult &&
        tryCatch.Results.Last().HeadItem?.Content?.InternalName != "ReturnOrStop")
    {
      tryCatch.AddResult(new RuleConvertResult() { HeadItem = contex.CreateNewStop(), Parent = options.ParentResult });
    }

    // With no usable catch the container is dropped: the try steps and the finally are returned
    // as one sequence, which becomes their parent.
    if (Catches.Count == 0)
    {
      var sequence = new SequenceConvertResult() { Parent = options.ParentResult };

      foreach (var item in tryCatch.Results)
      {
        sequence.AddResult(item);
      }

      if (fin is not null)
      {
        // The finally steps are placed after the try steps, so their order is kept once the
        // container is gone.
        sequence.AddResult(fin);
      }

      return sequence;
    }

    // Only the first usable catch is really converted: its steps are moved into the container's
    // catch branch. For example, with three usable catches, the first one's steps are added here,
    // and the other two each become one to-do item below.
    var catfirst = Catches.First();

    foreach (var item in catfirst.Results)
    {
      tryCatch.AddToCatch(item);
    }

    Catches.Remove(catfirst);

    foreach (var item in Catches)
    {
      // Later catches are rebuilt from their saved XmlBlock as to-do items, so the steps already
      // converted for them are not used.
      tryCatch.AddToCatch(ToDoConvertResult.Create(item.XmlBlock,
                                                   contex,
                                                   options with
                                                   {
                                                     ParentResult = tryCatch
                                                   }));
    }

    return tryCatch;
  }

  /// <summary>
  /// Sadrži konvertovane poruku greške.
  /// </summary>
  public record CatchConvertResult : ContainerConvertResult
  {
    /// <summary>
    /// Original xaml block.
    /// </summary>
    public XBlock XmlBlock { get; init; } = null!;

    /// <summary>
    /// Originalno ime promenljive za exception.
    /// </summary>
    public string? ExceptionVarName { get; init; }

    /// <summary>
    /// Originalan tip exceptioina.
    /// </summary>
    public ExceptionTypeEm ExceptionType { get; init; }

    /// <summary>
    /// The switch has only the discard arm, so every exception type maps to $ErrorMessage.
    /// </summary>
    public string SherpaExceptionVar => ExceptionType switch
    {
      _ => "$ErrorMessage"
    };
  }

  /// <summary>
  /// Returns null when the catch's ActivityAction holds nothing besides its argument. Otherwise it
  /// returns a catch result that carries the exception variable's name, with ExceptionType always
  /// set to AllExceptions.
  /// </summary>
  private CatchConvertResult? _catchConvert(XBlock xBlock, ConvertContext contex, in RuleConvertResult parentResult)
  {
    var activityAction = xBlock.FindInChildren("ActivityAction");

    // The exception variable is the DelegateInArgument found anywhere under
    // ActivityAction.Argument, and its Name attribute becomes ExceptionVarName.
    var argument = activityAction.FindInChildren("ActivityAction.Argument").DeepFindInChildren("DelegateInArgument")!;
    var exceptionVariable = argument.GetAttribute("Name")!;

    string icfs = argument.GetAttribute("TypeArguments")!;

    // Every child other than the argument counts as the catch body.
    var blocks = activityAction.Children.Where(x => x.ActivityName != "ActivityAction.Argument")
                               .ToList();

    if (blocks.Count == 0)
    {
      return null;
    }

    CatchConvertResult result = new ()
    {
      ExceptionVarName = exceptionVariable,
      ExceptionType = ExceptionTypeEm.AllExceptions,
      XmlBlock = xBlock,
      Parent = parentResult
    };

    // Only the first body block is converted. It gets a fresh OptionalContext, so options from the
    // outer conversion are not passed on, and ParentResult points to this catch result.
    var curent = RuleBase.FindRule(blocks.First()).Convert(blocks.First(),
                                                           contex,
                                                           new OptionalContext() { ParentResult = result, ParentRule = this });

    if (curent is not null)
    {
      result.AddResult(curent);
    }

    return result;
  }
}
