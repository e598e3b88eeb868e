/*
 * Builds the connection graph between designer items for a tree of conversion results, and adds
 * the items to a Root. Link first walks the tree through linkResults, which links items inside
 * each block and, via linkNextTo, joins the exits of one block to the head of the next sibling;
 * flowcharts and state machines have their own walkers. It then adds the Start edge, sends open
 * exits to Stop, folds continue and break items into their loops, and rewrites do-while loops as a
 * closing If. Nested processes become child roots, and the arranger lays out the result. All steps
 * share the root's one connections list, so their order matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Helpers;
using SherpaCore;
using SherpaCore.Models;
using UiPathCnv.Business.ConvertRules;

namespace UiPathCnv.Business.Sherpa;

/// <summary>
/// Derives from Root.FriendToLinker, which supplies the get_Connections, get_DesignerItems and
/// get_Processes accessors used here for every write to a Root; reads go through root.Connections
/// and root.DesignerItems.
/// </summary>
public class Linker : Root.FriendToLinker, ILinker {
  #region CreateLinks

  /// <summary>
  /// Picks the sink connector for an edge into item. A ReturnOrStop block is always entered through
  /// "Input"; any other item, including one with null Content, through the requested connector.
  /// E.g. a "No" edge asking for "InputLeft" into a ReturnOrStop becomes "Input".
  /// </summary>
  private static string fixInConnector(in DesignerItem item, in string inConnector) =>
    item.Content?.InternalName switch {
      "ReturnOrStop" => "Input",
      _              => inConnector
    };

  /// <summary>
  /// Collects the results whose exits are still open in a flowchart: the activity of each step with
  /// no Next, and the If of each decision with a missing branch. Children of other kinds are
  /// ignored. linkNextTo joins what this returns to whatever follows the flowchart.
  /// </summary>
  private static IEnumerable<RuleConvertResult> lastsOf(in IEnumerable<FlowChildResult> allSteps) {
    var lasts = new List<RuleConvertResult>();

    foreach (FlowChildResult step in allSteps) {
      switch (step) {
        case FlowStepResult stepResult: {
          if (stepResult.Next is null) {
            lasts.Add(stepResult.Activity);
          }

          break;
        }
        case FlowDecisionResult decision: {
          // A decision missing both branches is still added only once.
          if (decision.True is null || decision.False is null) {
            lasts.Add(decision.IfResult);
          }

          break;
        }
      }
    }

    return lasts;
  }

  /// <summary>
  /// Joins every exit of convertResult to next, recursing into the block's last children to find
  /// the real tails. When a branch is empty, the head's own connector points at next instead. Only
  /// exit edges are added; the block's inside is linked by linkResults. A result that matches no
  /// earlier case leaves through its head's "Next", and only when CanHasNext allows it.
  /// </summary>
  private static void linkNextTo(in RuleConvertResult convertResult, in DesignerItem next, in Root.ConnectionsList connections) {
    switch (convertResult) {
      case IfConvertResult ifResult: {
        // An empty Yes branch lets the head's "Yes" go straight to next; otherwise the branch tail
        // does. E.g. an If with Results [A, B] and an empty Else: B's exits go to next, and the
        // head's "No" goes to next through "InputLeft".
        if (ifResult.Results.Count() == 0) {
          connections.Add(ifResult.HeadItem.To(in next, "Yes", "Input"));
        } else {
          linkNextTo(ifResult.Results.Last(), in next, in connections);
        }

        if (ifResult.Else.Count() == 0) {
          connections.Add(ifResult.HeadItem.To(in next, "No", fixInConnector(in next, "InputLeft")));
        } else {
          linkNextTo(ifResult.Else.Last(), in next, in connections);
        }

        break;
      }
      case TryCatchConvertResult tryCatchResult: {
        // With a finally block only its tail continues to next. Without one, both the head's "Out"
        // and the tail of the catch chain lead to next; Catch.Last() throws when the catch list is
        // empty.
        if (tryCatchResult.Finally.Count() > 0) {
          linkNextTo(tryCatchResult.Finally.Last(), in next, in connections);
        } else {
          connections.Add(tryCatchResult.HeadItem.To(in next, "Out", "InputLeft"));
          linkNextTo(tryCatchResult.Catch.Last(), in next, in connections);
        }

        break;
      }
      case SwitchConvertResult switchResult: {
        // Each case tail joins next, and so does the default tail, or the head's "Default" when
        // the default is empty.
        foreach (string key in switchResult.AllCasesKeys) {
          var keyRes = switchResult[key];
          linkNextTo(keyRes.Last(), in next, in connections);
        }

        if (switchResult.Results.Count() > 0) {
          linkNextTo(switchResult.Results.Last(), in next, in connections);
        } else {
          connections.Add(switchResult.HeadItem.To(in next, "Default", "Input"));
        }

        break;
      }
      case ToDoConvertResult toDoResult: {
        if (toDoResult.HeadItem.Content.InternalName == "CollapseContainer") {
          Should.True(toDoResult.Results.Count() > 0);
          connections.Add(toDoResult.HeadItem.To(in next, "Out", fixInConnector(in next, "InputLeft")));
        } else {
          Should.True(toDoResult.HeadItem.Content.InternalName == "ToDoBlock");
          connections.Add(toDoResult.HeadItem.To(in next, "Next", "Input"));
        }


        break;
      }
      case FlowchartResult flowchartResult: {
        var fl = flowchartResult.Steps;

        // Each open tail found by lastsOf is joined to next, so a flowchart with several ending
        // steps gets one edge per tail.
        foreach (var last in lastsOf(in fl).ToList()) {
          switch (last) {
            // A tail decision inside a flowchart links only its missing branch. The existing
            // branch already points to a node in the same flowchart. An If that is a step's
            // activity is linked like any other block.
            case IfConvertResult ifLast when fl.Any(s => s is FlowDecisionResult d && ReferenceEquals(d.IfResult, ifLast)): {
              if (ifLast.Results.Count() == 0) {
                connections.Add(ifLast.HeadItem.To(in next, "Yes", "Input"));
              }

              if (ifLast.Else.Count() == 0) {
                connections.Add(ifLast.HeadItem.To(in next, "No", "Input"));
              }

              break;
            }
            default: {
              linkNextTo(last, in next, in connections);
              break;
            }
          }
        }


        break;
      }
      case SequenceConvertResult sequenceResult: {
        // An empty sequence adds no edge at all.
        if (sequenceResult.Results.Count() > 0) {
          linkNextTo(sequenceResult.Results.Last(), in next, in connections);
        }

        break;
      }
      // A trivial If has no branch bodies, so both of its outcomes go to next through "Input".
      case TrivialIfResult trivialIfResult: {
        connections.Add(trivialIfResult.HeadItem.To(in next, "Yes", "Input"));
        connections.Add(trivialIfResult.HeadItem.To(in next, "No", "Input"));
        break;
      }
      default: {
        // Items whose CanHasNext is false get no outgoing edge here.
        if (convertResult.HeadItem.CanHasNext) {
          connections.Add(convertResult.HeadItem.To(in next, "Next", "Input"));
        }

        break;
      }
    }
  }

  /// <summary>
  /// Links the inside of a single result; with one element there is no previous sibling, so no edge
  /// into its head is made.
  /// </summary>
  private static void linkResults(in RuleConvertResult result, in Root.ConnectionsList connections, in ICancellationCheck cancellation) =>
    linkResults(new[] {result}, in connections, in cancellation);

  /// <summary>
  /// Walks a sibling list in order. The exits of each element are joined to the head of the
  /// following one through linkNextTo, and each element's own children are linked recursively by
  /// kind. The first head and the last tails are left to the caller, which knows what comes before
  /// and after. E.g. [A, If(B), C] gives If Yes→B, A→If head, B→C and If No→C when the Else is
  /// empty.
  /// </summary>
  private static void linkResults(in IEnumerable<RuleConvertResult> results, in Root.ConnectionsList connections, in ICancellationCheck cancellation) {
    // An empty list adds nothing and skips the cancellation check.
    if (results.Count() == 0) {
      return;
    }

    RuleConvertResult? prev = null;

    foreach (var cur in results) {
      cancellation.Check();
      if (prev is not null) {
        linkNextTo(prev, cur.HeadItem, in connections);
      }

      // Only the first matching case runs, so ContainerConvertResult, tested last, takes only
      // containers that fit none of the earlier kinds; results matching no case get no inner
      // edges.
      switch (cur) {
        case TryCatchConvertResult tryCatch: {
          linkResults(tryCatch.Results, in connections, in cancellation);
          linkResults(tryCatch.Catch, in connections, in cancellation);
          // First() on Results and Catch needs a non-empty try body and catch chain; an empty one
          // throws here. The head's "Next" starts the try body and its "Error" the catch chain.
          connections.Add(tryCatch.HeadItem.To(tryCatch.Results.First().HeadItem, "Next", "Input"));
          connections.Add(tryCatch.HeadItem.To(tryCatch.Catch.First().HeadItem, "Error", "InputLeft"));
          if (tryCatch.Finally.Count() > 0) {
            linkResults(tryCatch.Finally, in connections, in cancellation);
            // The head's "Out" enters the finally block, and the catch tail also continues into
            // it.
            connections.Add(tryCatch.HeadItem.To(tryCatch.Finally.First().HeadItem, "Out", "InputLeft"));
            linkNextTo(tryCatch.Catch.Last(), tryCatch.Finally.First().HeadItem, in connections);
          }

          break;
        }
        // An empty branch adds no edge here; linkNextTo later points the head's open connector at
        // whatever follows the If.
        case IfConvertResult ifResult: {
          if (ifResult.Results.Count() > 0) {
            connections.Add(ifResult.HeadItem.To(ifResult.Results.First().HeadItem, "Yes", "Input"));
            linkResults(ifResult.Results, in connections, in cancellation);
          }

          if (ifResult.Else.Count() > 0) {
            connections.Add(ifResult.HeadItem.To(ifResult.Else.First().HeadItem, "No", "InputLeft"));
            linkResults(ifResult.Else, in connections, in cancellation);
          }

          break;
        }
        // The head's iteration connector, named by OutIterationConnection, enters the body, and
        // the body tail is linked back to the head as the loop's back edge. The loop's own exit is
        // not made here.
        case LoopConvertResult loopResult: {
          Should.True(() => loopResult.Results.Count() > 0);
          connections.Add(loopResult.HeadItem.To(loopResult.Results.First().HeadItem,
                                                 loopResult.OutIterationConnection, "InputLeft"));
          linkResults(loopResult.Results, in connections, in cancellation);

          linkNextTo(loopResult.Results.Last(), loopResult.HeadItem, in connections);
          break;
        }
        case SwitchConvertResult switchResult: {
          // Case connectors are numbered from 1 in AllCasesKeys order, so the second key is
          // reached through "Yes2". A case with no results throws at First().
          int caseNam = 1;
          foreach (string ck in switchResult.AllCasesKeys) {
            var caseRes = switchResult[ck];
            linkResults(in caseRes, in connections, in cancellation);
            connections.Add(switchResult.HeadItem.To(caseRes.First().HeadItem, $"Yes{caseNam}", "InputLeft"));
            caseNam++;
          }

          // The default branch hangs off "Default"; when it is empty that connector stays open for
          // linkNextTo or linkFreeItemsToStop.
          linkResults(switchResult.Results, in connections, in cancellation);

          if (switchResult.Results.Count() > 0) {
            connections.Add(switchResult.HeadItem.To(switchResult.Results.First().HeadItem, "Default", "Input"));
          }

          break;
        }
        case ToDoConvertResult toDoResult: {
          if (toDoResult.HeadItem.Content.InternalName == "CollapseContainer") {
            connections.Add(toDoResult.HeadItem.To(toDoResult.Results.First().HeadItem, "Next", "Input"));
            linkResults(toDoResult.Results, in connections, in cancellation);
          }

          break;
        }
        case FlowchartResult flowchartResult: {
          linkFlowchart(in flowchartResult, in connections, in cancellation);
          break;
        }
        case StateMachineConvertResult stateMachineResult: {
          linkStateMachine(in stateMachineResult, in connections, in cancellation);
          break;
        }
        case ContainerConvertResult containerResult: {
          linkResults(containerResult.Results, in connections, in cancellation);
          break;
        }
      }

      // prev is set after the recursion, so the next sibling is joined to the tails of this whole
      // block, not just to its head.
      prev = cur;
    }
  }

  /// <summary>
  /// Turns each state's transitions into a chain of condition checks. The state head's "Next"
  /// enters the first transition's If; each If's Yes path leads to its target state and its "No" to
  /// the next transition's If; the last "No" returns to the state head. E.g. state S with T1→A and
  /// T2→B gives S→If1, If1 Yes→A, If1 No→If2, If2 Yes→B and If2 No→S. States with no transitions
  /// get no edges here.
  /// </summary>
  private static void linkStateMachine(in StateMachineConvertResult stateMachineResult, in Root.ConnectionsList connections,
    in ICancellationCheck cancellation) {
    foreach (var aState in stateMachineResult.States) {
      if (aState.Transitions.Count() > 0) {
        TransitionResult transitionRes = aState.Transitions.First();
        connections.Add(aState.HeadItem.To(transitionRes.IfResult.HeadItem, "Next", "Input"));
        // Single needs exactly one state with the transition's target reference; none or several
        // throw.
        var next = stateMachineResult.States.Single(s => s.Reference == transitionRes.ToStateReference);
        // The transition's If is linked inside first; when its Yes body is non-empty, the body
        // tail, not the head, goes to the target state.
        linkResults(transitionRes.IfResult, in connections, in cancellation);
        if (transitionRes.IfResult.Results.Count() > 0) {
          linkNextTo(transitionRes.IfResult.Results.Last(), next.HeadItem, in connections);
        } else {
          connections.Add(transitionRes.IfResult.HeadItem.To(next.HeadItem, "Yes", "Input"));
        }

        foreach (var nextTransition in aState.Transitions.Skip(1)) {
          connections.Add(transitionRes.IfResult.HeadItem.To(nextTransition.IfResult.HeadItem, "No", "Input"));
          transitionRes = nextTransition;
          next = stateMachineResult.States.Single(s => s.Reference == transitionRes.ToStateReference);
          linkResults(transitionRes.IfResult, in connections, in cancellation);
          if (transitionRes.IfResult.Results.Count() > 0) {
            linkNextTo(transitionRes.IfResult.Results.Last(), next.HeadItem, in connections);
          } else {
            connections.Add(transitionRes.IfResult.HeadItem.To(next.HeadItem, "Yes", "Input"));
          }
        }

        connections.Add(transitionRes.IfResult.HeadItem.To(aState.HeadItem, "No", "Input"));
      }
    }
  }

  /// <summary>
  /// Links a flowchart's own graph. Each decision's "Yes" and "No" go to the head of the step or
  /// decision they name, and each step's activity is linked inside and its exits joined to its
  /// Next. Missing targets add nothing here; linkNextTo's flowchart case joins them to whatever
  /// follows. Any child kind other than a step or a decision throws.
  /// </summary>
  private static void linkFlowchart(in FlowchartResult flowchartResult, in Root.ConnectionsList connections, in ICancellationCheck cancellation) {
    foreach (FlowChildResult step in flowchartResult.Steps) {
      switch (step) {
        case FlowDecisionResult decision: {
          if (decision.True is not null) {
            switch (decision.True) {
              case FlowDecisionResult nextDecision: {
                connections.Add(decision.IfResult.HeadItem.To(nextDecision.IfResult.HeadItem, "Yes", "Input"));
                break;
              }
              case FlowStepResult nextStep: {
                connections.Add(decision.IfResult.HeadItem.To(nextStep.Activity.HeadItem, "Yes", "Input"));
                break;
              }
              default: throw new Exception("Unexpected");
            }
          }

          if (decision.False is not null) {
            switch (decision.False) {
              case FlowDecisionResult nextDecision: {
                connections.Add(decision.IfResult.HeadItem.To(nextDecision.IfResult.HeadItem, "No", "Input"));
                break;
              }
              case FlowStepResult nextStep: {
                connections.Add(decision.IfResult.HeadItem.To(nextStep.Activity.HeadItem, "No", "Input"));
                break;
              }
              default: throw new Exception("Unexpected");
            }
          }

          break;
        }
        case FlowStepResult stepResult: {
          RuleConvertResult act = stepResult.Activity;

          // The activity is linked alone, so no edge from an earlier step is made here; that edge
          // comes from the earlier step's own Next handling.
          linkResults(act, in connections, in cancellation);

          if (stepResult.Next is not null) {
            switch (stepResult.Next) {
              case FlowDecisionResult nextDecision: {
                // A decision target is entered at its If head, a step target at its activity's
                // head.
                linkNextTo(act, nextDecision.IfResult.HeadItem, in connections);
                break;
              }
              case FlowStepResult nextStep: {
                linkNextTo(act, nextStep.Activity.HeadItem, in connections);
                break;
              }
              default: throw new Exception("Unexpected");
            }
          }

          break;
        }
        default: throw new Exception("Unexpected");
      }
    }
  }

  /// <summary>
  /// Closes open exits in the tree by pointing them at stop. Each result kind has its own
  /// connectors that must be present, and one is added only when the item has no edge from that
  /// connector yet, so edges made earlier are kept. Each lookup scans the whole connection list.
  /// </summary>
  private static void linkFreeItemsToStop(in RuleConvertResult convertResult, DesignerItem stop, Root.ConnectionsList connections) {
    convertResult.VisitAll(r => {
      var item = r.HeadItem;

      switch (r) {
        case IfConvertResult or TrivialIfResult: {
          // Yes and No are checked separately, so an If with one branch already linked gets only
          // the other. The No edge is routed through fixInConnector for the stop item.
          bool hasYes = connections.FirstOrDefault(c => c.SourceID == item.ID && c.SourceConnectorName == "Yes") is not null;
          if (!hasYes) {
            connections.Add(item.To(stop, "Yes", "Input"));
          }

          bool hasNo = connections.FirstOrDefault(c => c.SourceID == item.ID && c.SourceConnectorName == "No") is not null;
          if (!hasNo) {
            connections.Add(item.To(stop, "No", fixInConnector(in stop, "InputLeft")));
          }

          break;
        }
        // These kinds only need their "Next" exit, checked by connector name.
        case WhileConvertResult or DoWhileConvertResult: {
          if (connections.FirstOrDefault(c => c.SourceID == item.ID && c.SourceConnectorName == "Next") is null) {
            connections.Add(item.To(stop, "Next", "Input"));
          }

          break;
        }
        // Only "Default" is filled in; linkResults already added an edge for each case connector.
        case SwitchConvertResult: {
          if (connections.FirstOrDefault(c => c.SourceID == item.ID && c.SourceConnectorName == "Default") is null) {
            connections.Add(item.To(stop, "Default", "Input"));
          }

          break;
        }
        case ForConvertResult: {
          if (connections.FirstOrDefault(c => c.SourceID == item.ID && c.SourceConnectorName == "Next") is null) {
            connections.Add(item.To(stop, "Next", "Input"));
          }

          break;
        }
        case ForEachConvertResult: {
          if (connections.FirstOrDefault(c => c.SourceID == item.ID && c.SourceConnectorName == "Next") is null) {
            connections.Add(item.To(stop, "Next", "Input"));
          }

          break;
        }
        case ForEachRowConvertResult forRow: {
          if (connections.FirstOrDefault(c => c.SourceID == item.ID && c.SourceConnectorName == "Next") is null) {
            connections.Add(item.To(stop, "Next", "Input"));
          }

          break;
        }
        case ToDoConvertResult toDo: {
          // As in the default case, children of a collapse container leave through its "Out".
          if (r.Parent is ToDoConvertResult parentContainer && parentContainer.HeadItem.Content.InternalName == "CollapseContainer") {
            break;
          }

          if (item.Content.InternalName == "CollapseContainer") {
            bool hasOut = connections.FirstOrDefault(c => c.SourceID == item.ID && c.SourceConnectorName == "Out") is not null;
            if (!hasOut) {
              connections.Add(item.To(stop, "Out", fixInConnector(in stop, "InputLeft")));
            }
          } else {
            if (item.CanHasNext && !connections.Any(c => c.SourceID == item.ID)) {
              connections.Add(item.To(stop, "Next", "Input"));
            }
          }

          break;
        }
        default: {
          // An item gets a "Next" edge to stop only when CanHasNext holds and it has no outgoing
          // edge from any connector.
          if (item.CanHasNext && !connections.Any(c => c.SourceID == item.ID)) {
            if (r.Parent is ToDoConvertResult parentToDo) {
              if (parentToDo.HeadItem.Content.InternalName == "CollapseContainer") {
                break;
              }
            }

            connections.Add(item.To(stop, "Next", "Input"));
          }

          break;
        }
      }
    });
  }

  /// <summary>
  /// Removes a continue or break item from the diagram and sends its incoming edges where the jump
  /// goes: a continue to the head of its nearest enclosing loop, a break to the item the loop's
  /// "Next" leads to. Each redirected edge keeps its source connector, and the item's own outgoing
  /// edges are dropped. Other results are left alone.
  /// </summary>
  private static void removeContinueBreakAndReconnectItems(in Root root, in RuleConvertResult convertResult) {
    if (convertResult is ContinueConvertResult) {
      var continueItem = convertResult.HeadItem;
      get_DesignerItems(root).Remove(continueItem);
      var loop = convertResult.SearchParent(r => r is LoopConvertResult);
      // The incoming edges are copied with ToList before RemoveAll drops them; a lazy query would
      // find none afterwards.
      var continueConnections = root.Connections.Where(c => c.SinkID == continueItem.ID).ToList();
      get_Connections(root).RemoveAll(c => c.SourceID == continueItem.ID);
      get_Connections(root).RemoveAll(c => c.SinkID == continueItem.ID);
      foreach (var c in continueConnections) {
        get_Connections(root).Add(loop.HeadItem.From(c.SourceID, c.SourceConnectorName));
      }
    } else if (convertResult is BreakConvertResult) {
      var breakItem = convertResult.HeadItem;
      get_DesignerItems(root).Remove(breakItem);
      var loop = convertResult.SearchParent(r => r is LoopConvertResult);
      // Single needs exactly one "Next" edge on the loop and its target among the designer items.
      // Link runs this after linkFreeItemsToStop and after adding Stop, so a loop at the end of
      // the flow already leads to Stop.
      var loopNextConnection = root.Connections.Single(c => c.SourceID == loop.HeadItem.ID && c.SourceConnectorName == "Next");
      var loopNextItem = root.DesignerItems.Single(i => i.ID == loopNextConnection.SinkID);
      var breakConnections = root.Connections.Where(c => c.SinkID == breakItem.ID).ToList();
      get_Connections(root).RemoveAll(c => c.SourceID == breakItem.ID);
      get_Connections(root).RemoveAll(c => c.SinkID == breakItem.ID);
      foreach (var c in breakConnections) {
        get_Connections(root).Add(loopNextItem.From(c.SourceID, c.SourceConnectorName));
      }
    }
  }

  /// <summary>
  /// Rewrites a do-while as its body followed by a closing If from CreateIfItem, so the body runs
  /// once before the condition is tested. The old head's "Iteration" target becomes the If's "Yes"
  /// and its "Next" target the If's "No", and edges that returned from the body tail now enter the
  /// If. Any exception is logged and written into the old head's display name.
  /// </summary>
  private static void replaceDoWhileToIfAndReconnectItems(in Root.ConnectionsList connectionsList, in IList<DesignerItem> designerItems,
    in RuleConvertResult convertResult, in BlocksPalette blocksPalette, in Action<string> addMessageToLog) {
    if (convertResult is DoWhileConvertResult doWhile) {
      var doWhileItem = doWhile.HeadItem;
      try {
        // Last() throws on an empty body, which lands in the catch below.
        var lastIterationItem = doWhile.Results.Last().HeadItem;
        var ifConvertItem = doWhile.CreateIfItem(in blocksPalette);
        // When the body ends in an If, control comes back to the loop head from the tails of its
        // two branches, so each branch is looked up on its own.
        if (lastIterationItem.Content.InternalName == "IfCondition") {
          var ifResult = (IfConvertResult)doWhile.Results.Last();

          var yesResult = ifResult.Results.LastOrDefault();
          var noResult = ifResult.Else.LastOrDefault();

          // A branch tail with no edge back to the loop head (a break leaves the loop) gives a null
          // too. More than one edge throws, and the catch below turns that into a log entry.
          Connection? yesIterationConection = yesResult is null ? null : connectionsList.SingleOrDefault(c => c.SourceID == yesResult.HeadItem.ID && c.SinkID == doWhileItem.ID);
          Connection? noIterationConection = noResult is null ? null : connectionsList.SingleOrDefault(c => c.SourceID == noResult.HeadItem.ID && c.SinkID == doWhileItem.ID);

          designerItems.Remove(doWhileItem);
          designerItems.Add(ifConvertItem);
          // Single needs exactly one "Iteration" edge, and below exactly one "Next" edge, on the
          // old head.
          var iterationConection = connectionsList.Single(c => c.SourceID == doWhileItem.ID && c.SourceConnectorName == "Iteration");
          connectionsList.Remove(iterationConection);
          connectionsList.Add(ifConvertItem.To(iterationConection.SinkID, "Yes", "Input"));

          var nextConnection = connectionsList.Single(c => c.SourceID == doWhileItem.ID && c.SourceConnectorName == "Next");
          connectionsList.Remove(nextConnection);
          connectionsList.Add(ifConvertItem.To(nextConnection.SinkID, "No", "InputLeft"));

          // Each branch tail that looped back now enters the If, keeping its own source connector.
          if (yesIterationConection is not null) {
            connectionsList.Remove(yesIterationConection);
            connectionsList.Add(yesResult.HeadItem.To(ifConvertItem, yesIterationConection.SourceConnectorName, "Input"));
          }

          if (noIterationConection is not null) {
            connectionsList.Remove(noIterationConection);
            connectionsList.Add(noResult.HeadItem.To(ifConvertItem, noIterationConection.SourceConnectorName, "Input"));
          }
        } else {
          // Here exactly one edge from the last body item back to the head is required.
          var iterationConection = connectionsList.Single(c => c.SourceID == lastIterationItem.ID && c.SinkID == doWhileItem.ID);
          designerItems.Remove(doWhileItem);
          designerItems.Add(ifConvertItem);

          var outIterationConection = connectionsList.Single(c => c.SourceID == doWhileItem.ID && c.SourceConnectorName == "Iteration");
          connectionsList.Remove(outIterationConection);
          connectionsList.Add(ifConvertItem.To(outIterationConection.SinkID, "Yes", "Input"));

          var nexts = connectionsList.Where(c => c.SourceID == doWhileItem.ID && c.SourceConnectorName == "Next");
          if (nexts.Count() == 0 && convertResult.Parent is ToDoConvertResult toDoConvertResult) {
            addMessageToLog($"Warning for DoWhile(IdRef={doWhile.IdRef}): the DoWhile turned out inside the ToDo block {Environment.NewLine}");
            var parentNextConnection = connectionsList.FirstOrDefault(c => c.SourceID == toDoConvertResult.HeadItem.ID && c.SourceConnectorName == "Out");
            if (parentNextConnection is not null) {
              connectionsList.Add(ifConvertItem.To(parentNextConnection.SinkID, "No", "InputLeft"));
            } else {
              addMessageToLog($"Warning for DoWhile(IdRef={doWhile.IdRef}): not found out ToDo connection {Environment.NewLine}");
            }
          } else if (nexts.Count() == 1) {
            var nextConnection = nexts.First();
            connectionsList.Remove(nextConnection);
            connectionsList.Add(ifConvertItem.To(nextConnection.SinkID, "No", "InputLeft"));
          } else {
            addMessageToLog($"Error for DoWhile(IdRef={doWhile.IdRef}): the DoWhile has multiple({nexts.Count()}) Next connections {Environment.NewLine}");
          }

          // The back edge from the last body item is moved onto the If.
          connectionsList.Remove(iterationConection);
          connectionsList.Add(lastIterationItem.To(ifConvertItem, iterationConection.SourceConnectorName, "Input"));
        }

        // Edges still entering the old loop head from outside the loop are redirected to the first
        // body item; those from inside it (a continue, an empty branch of a closing If) go to the
        // new If. All remaining edges of the old head are dropped.
        var remConns = connectionsList.Where(c => c.SinkID == doWhileItem.ID).ToList();
        connectionsList.RemoveAll(c => c.SourceID == doWhileItem.ID);
        connectionsList.RemoveAll(c => c.SinkID == doWhileItem.ID);
        // Outside edges are sent to the first body item; bodyIds holds the head ID of every result
        // inside the body, which tells inside edges from outside ones.
        var throughItem = doWhile.Results.First().HeadItem;
        var bodyIds = new HashSet<Guid>();
        doWhile.Results.ToList().ForEach(r => r.VisitAll(b => bodyIds.Add(b.HeadItem.ID)));
        foreach (var conn in remConns) {
          connectionsList.Add((bodyIds.Contains(conn.SourceID) ? ifConvertItem : throughItem).From(conn.SourceID, conn.SourceConnectorName));
        }
      } catch (Exception ex) {
        addMessageToLog($"Exception for DoWhile(IdRef={doWhile.IdRef}):{Environment.NewLine}" +
                        $"  {ex}{Environment.NewLine}");
        doWhileItem.Content.DisplayName =
          $"Error({ex.Message}) at DoWhile converting, so 'While'(but should DoWhile!) cycle used instead of DoWhile.";
      }
    }
  }

  /// <summary>
  /// Runs the whole linking pass on root. Each step below reads edges the earlier ones made, so the
  /// order is needed; a cancellation check between steps can stop the pass part way.
  /// </summary>
  public void Link(Root root, in RuleConvertResult convertResult, in ConvertContext contex, in IPositionsArranger arranger) {
    contex.Cancellation.Check();
    contex.ProgessCallback.Link.Start();

    // Links the tree's inner edges before any item is registered in root.
    linkResults(in convertResult, get_Connections(root), contex.Cancellation);

    var idsResultsDic = new Dictionary<Guid, RuleConvertResult>();
    var processesResults = new List<ProcessConvertResult>();
    // Registers head items in root and maps IDs to results for the arranger. The first result seen
    // for an ID wins and is the only one collected as a process, but each visit still adds its
    // head item to the designer items. The Should check expects no empty results and no missing
    // heads.
    convertResult.VisitAll(r => {
      var item = r.HeadItem;
      Should.False(r is EmptyConvertResult || item is null);
      get_DesignerItems(root).Add(r.HeadItem);
      if (!idsResultsDic.ContainsKey(r.HeadItem.ID)) {
        idsResultsDic.Add(r.HeadItem.ID, r);
        if (r is ProcessConvertResult process) {
          processesResults.Add(process);
        }
      }
    });
    contex.Cancellation.Check();

    // The start item leads into the tree's top head; the tree's final exits stay open until the
    // next step.
    get_Connections(root).Add(root.Start.HeadItem.To(convertResult.HeadItem, "Next", "Input"));

    contex.Cancellation.Check();
    // Stop is added after the open exits are linked and before continue and break are removed,
    // since a break needs the loop's "Next" target among the designer items.
    linkFreeItemsToStop(in convertResult, root.Stop.HeadItem, get_Connections(root));
    get_DesignerItems(root).Add(root.Stop.HeadItem);
    idsResultsDic.Add(root.Start.HeadItem.ID, root.Start);
    idsResultsDic.Add(root.Stop.HeadItem.ID, root.Stop);
    contex.Cancellation.Check();
    // Runs once every loop has its "Next" edge, which breaks need. The do-while rewrite comes
    // after, so an edge a continue sends to a do-while head is then redirected by that rewrite.
    convertResult.VisitAll(r => removeContinueBreakAndReconnectItems(in root, in r));
    contex.Cancellation.Check();
    var blocksPalette = contex.BlocksPalette;
    var addMessageToLog = contex.AddMessageToLog;
    convertResult.VisitAll(r => replaceDoWhileToIfAndReconnectItems(get_Connections(root), get_DesignerItems(root), r, in blocksPalette, in addMessageToLog));


    // Processes whose root is a workflow are kept once per process name, the first seen winning,
    // and get their roots after all others; every other process gets its own root each time it
    // appears.
    var wfres = new Dictionary<string, WorkflowConvertResult>();
    foreach (ProcessConvertResult processResult in processesResults) {
      contex.Cancellation.Check();
      if (processResult.Root is WorkflowConvertResult wfRes) {
        if (!wfres.ContainsKey(processResult.ProcessName)) {
          wfres.Add(processResult.ProcessName, wfRes);
        }
      } else {
        // Each child root is built by Root.CreateFrom, with this linker and the arranger passed
        // along.
        var processRoot = Root.CreateFrom(processResult.Root, contex, processResult.ProcessName, this, arranger, processResult.SherpaFolder);
        get_Processes(root).Add(processRoot);
      }
    }

    foreach (var wfre in wfres) {
      var processRoot = Root.CreateFrom(wfre.Value, contex, wfre.Key, this, arranger, wfre.Value.SherpaFolder);
      get_Processes(root).Add(processRoot);
    }

    contex.Cancellation.Check();
    // Positions are laid out last, using the ID map that now also holds Start and Stop.
    arranger.Arrange(ref root, contex, idsResultsDic);
  }

  /// <summary>
  /// Explicit interface member that forwards to the public Link.
  /// </summary>
  void ILinker.Link(Root root, in RuleConvertResult convertResult, in ConvertContext contex, in IPositionsArranger arranger) => Link(root, in convertResult, in contex, in arranger);
  #endregion
}
