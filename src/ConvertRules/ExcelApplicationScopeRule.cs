/*
 * Converts an Excel application scope block into an open-document item, the converted body
 * activities, an optional save item and a close item, all collected in one
 * ExcelApplicationScopeConvertResult. Nested scopes find the enclosing scope's open item through
 * the parent result chain and give their own workbook variable the next number. The open item is
 * added as the first result, which the nearest-open search depends on. The finished result is then
 * passed to the process wrapper, which may wrap it depending on the annotation.
 */
using Helpers;
using SherpaCore.Models;
using System;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
  internal class ExcelApplicationScopeRule : Rule<ExcelApplicationScopeRule>
  {
    /// <summary>
    /// Walks up from parentResult to the closest enclosing Excel scope result and returns the head
    /// item of its first result, which must be an open-document item. Returns null when there is no
    /// enclosing scope.
    /// </summary>
    private static DesignerItem? _trySearchNearestOpenExcel
      (in RuleConvertResult parentResult)
    {
      ExcelApplicationScopeConvertResult? scopeExcel;

      scopeExcel = parentResult.SearchParent
        (r => r is ExcelApplicationScopeConvertResult)
        as ExcelApplicationScopeConvertResult;

      if (scopeExcel is null)
        return null;

      DesignerItem openExcel = scopeExcel.Results.First().HeadItem;
      Should.True(() => openExcel.Content.InternalName == "OpenExcelDocument");

      return openExcel;
    }

    /// <summary>
    /// Non-null variant for callers that must sit inside an Excel scope; it asserts that the search
    /// found one.
    /// </summary>
    public static DesignerItem SearchNearestOpenExcel
      (in RuleConvertResult parentResult)
    {
      DesignerItem? openExcel = _trySearchNearestOpenExcel(in parentResult);
      Should.True(() => openExcel != null);

      return openExcel;
    }

    protected override RuleConvertResult _convert
      (XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
      _checkIsRuleMatched(in xBlock);

      #region HeadItem

      // Stays 0 at top level, so the workbook variable becomes $ExcelWorkbook1. Inside a scope
      // whose variable is $ExcelWorkbook1, the number captured by endNumRegex's num group is 1, so
      // this scope gets $ExcelWorkbook2.
      int iOpenExcelDocument = 0;
      if (options.ParentResult is not null)
      {
        DesignerItem? openExcel = _trySearchNearestOpenExcel
          (options.ParentResult);

        if (openExcel is not null)
        {
          string numVal = openExcel.Content.Properties["ExcelWorkbookInstance"]
            .Value;

          Match numMatch = endNumRegex.Match(numVal);
          Should.True(() => numMatch.Success);

          iOpenExcelDocument
            = int.Parse(numMatch.Groups["num"].Value);
        }
      }

      // OpenExcelDocument
      DesignerItem headItem = DesignerItem.Create
        (contex.BlocksPalette, "OpenExcelDocument", null);

      (string? path, bool noWrap) attrExc = getAttributeOrInArgumentOrNull
          ("WorkbookPath", in xBlock, in contex, options.ParentResult);

      string? path = attrExc.path;
      bool noWrap = attrExc.noWrap;
      // When noWrap is set the value is used as is; otherwise it is quoted as a string literal, so
      // C:\a.xlsx becomes "C:\a.xlsx".
      if (path is not null)
      {
        headItem.Content.Properties["Path"].Value
          = noWrap ? path : $"\"{path}\"";
      }

      // Headitem.ExcelWorkbookInstance
      headItem.Content.Properties["ExcelWorkbookInstance"].Value
        = $"$ExcelWorkbook{iOpenExcelDocument + 1}";

      // Headitem.UseCOM
      headItem.Content.Properties["UseCOM"].Value = "True";

      // Headitem.ReadOnly
      string? readOnly = xBlock.GetAttribute("ReadOnly");
      // Blank or missing attributes leave the palette's default values unchanged.
      if (!string.IsNullOrWhiteSpace(readOnly))
        headItem.Content.Properties["ReadOnly"].Value = readOnly;

      // Headitem.Visible
      string? visible = xBlock.GetAttribute("Visible");
      if (!string.IsNullOrWhiteSpace(visible))
        headItem.Content.Properties["Visible"].Value = visible;

      // Headitem.ReadPassword
      string? readPassword = xBlock.GetAttribute("Password");
      if (!XmlHelper.IsNullOrEmpty(readPassword))
        headItem.Content.Properties["ReadPassword"].Value = readPassword;

      // Headitem.WritePassword
      string? writePassword = xBlock.GetAttribute("EditPassword");
      if (!XmlHelper.IsNullOrEmpty(writePassword))
        headItem.Content.Properties["WritePassword"].Value = writePassword;

      ExcelApplicationScopeConvertResult result;

      // Parent is set so that rules converting the body can reach this scope through SearchParent.
      result = new()
      {
        IdRef = xBlock.IdRef,
        Parent = options.ParentResult,
      };

      // Added before any body results so that Results.First() in _trySearchNearestOpenExcel
      // returns this open item.
      result.AddResult(new RuleConvertResult
      {
        HeadItem = headItem,
        Parent = result,
      });

      // CreateNewFile
      string? createNewFileVal = xBlock.GetAttribute("CreateNewFile");
      if (createNewFileVal is null || bool.Parse(createNewFileVal))
      {
        // empty
      }
      #endregion


      #region InnerItems
      // The body activities sit under the ExcelApplicationScope.Body and ActivityAction children.
      XBlock actionStep = xBlock.FindInChildren
        ("ExcelApplicationScope.Body")
        .FindInChildren("ActivityAction");

      XBlock? chainedSeqBlock = actionStep.FindInChildren("Sequence");
      // Without a Sequence child, each direct child is converted on its own and empty results are
      // dropped. With one, the whole sequence is converted as a single result and added even if it
      // is empty. Both paths pass this result as ParentResult, so nested scopes can see it.
      if (chainedSeqBlock is null)
      {
        foreach (XBlock chainedBlock in actionStep.Children)
        {
          IConvertRule chainedRule = FindRule(chainedBlock);

          RuleConvertResult chainedResult = chainedRule.Convert
            (chainedBlock, contex,
            options with { ParentResult = result, ParentRule = this });

          if (chainedResult is EmptyConvertResult)
            continue;

          result.AddResult(chainedResult);
        }
      }
      else
      {
        IConvertRule chainedRule = FindRule(chainedSeqBlock);

        RuleConvertResult chainedResult = chainedRule.Convert
          (chainedSeqBlock, contex,
          options with { ParentResult = result, ParentRule = this });

        result.AddResult(chainedResult);
      }
      #endregion


      #region TailItems
      string? autoSaveVal = xBlock.GetAttribute("AutoSave");
      // The save item is added when AutoSave is absent or parses as true; bool.Parse throws on any
      // text other than true or false.
      if (autoSaveVal is null || bool.Parse(autoSaveVal))
      {
        DesignerItem saveExcel = DesignerItem.Create
          (contex.BlocksPalette, "SaveExcelDocument", null);

        // Copying the names from the head item makes save and close act on the same workbook that
        // was opened above.
        saveExcel.Content.Properties["ExcelWorkbookInstance"].Value
          = headItem.Content.Properties["ExcelWorkbookInstance"].Value;
        saveExcel.Content.Properties["ExcelInstance"].Value
          = headItem.Content.Properties["ExcelInstance"].Value;
        if (!XmlHelper.IsNullOrEmpty(readPassword))
          saveExcel.Content.Properties["ReadPassword"].Value = readPassword;
        if (!XmlHelper.IsNullOrEmpty(writePassword))
          saveExcel.Content.Properties["WritePassword"].Value = writePassword;

        result.AddResult(new RuleConvertResult
        {
          HeadItem = saveExcel,
          Parent = result,
        });
      }

      #region CloseExcelDocument
      // The close item is added in every case and is always the last result.
      DesignerItem closeExcel = DesignerItem.Create
        (contex.BlocksPalette, "CloseExcelDocument", null);

      closeExcel.Content.Properties["ExcelWorkbookInstance"].Value
        = headItem.Content.Properties["ExcelWorkbookInstance"].Value;
      closeExcel.Content.Properties["ExcelInstance"].Value
        = headItem.Content.Properties["ExcelInstance"].Value;

      result.AddResult(new RuleConvertResult
      {
        HeadItem = closeExcel,
        Parent = result,
      });
      #endregion

      // The annotation is read together with the Sequence block, which is null when the body had
      // none. WrapByProcessIfNeed uses it with SequenceRule.IgnoredNames, and its return value is
      // what the caller receives.
      string? annotation = xBlock.GetAnnotation(in chainedSeqBlock);
      RuleConvertResult finalResult = ProcessConvertResult.WrapByProcessIfNeed
        (in contex, in annotation, result,in options,
        in SequenceRule.IgnoredNames);

      return finalResult;
      #endregion
    }
  }
}
