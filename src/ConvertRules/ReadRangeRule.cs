using System;
using Helpers;
using SherpaCore;
using SherpaCore.Models;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules
{
    /// <summary>
    /// Converter for read range rule.
    /// </summary>
    internal class ReadRangeRule : Rule<ReadRangeRule>
    {
        /*
         <ui:ReadRange DisplayName="Read Range" ContinueOnError="{x:Null}" TimeoutMS="{x:Null}" AddHeaders="True" DataTable="[Output.Data]" Range="A1:D20" SheetName="2022 предварителен план" WorkbookPath="[xlFile]" />
         <ui:ReadRange DisplayName="Read Range" ContinueOnError="{x:Null}" TimeoutMS="{x:Null}" AddHeaders="False" DataTable="[Output.Data]" Range="{x:Null}" SheetName="Input.xlsx" WorkbookPath="Input.xlsx" />
         */
        protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            // Throws or rejects if the block is not a ReadRange element, so every later step can
            // assume its attribute names.
            this._checkIsRuleMatched(xBlock);

            // Excel.GetRange
            // Arguments:
            //  Range (argument or attribute) > Property Range
            //  SheetName (argument or attribute) > Property Worksheet
            //  AddHeaders (attribute) > Property HasHeaders
            //  DataTable (argument) < Property Result
            //
            var designerParent = DesignerItem.Create(contex.BlocksPalette, "GetExcelRange");
            // The source workbook object has no counterpart, so the target block's workbook
            // instance is always left for the user to set by hand.
            contex.AddMessageToLog(xBlock.IdRef + ": Property ExcelWorkbookInstance value should be manually changed!");

            // SheetName
            var (sheetName, sheetName_LangType) = getAttributeOrInArgumentOrNull("SheetName",xBlock, contex, options.ParentResult);
            if (sheetName != null)
            {
                // Only the worksheet passes an expression through convertExpression; a literal
                // such as 2022 предварителен план is wrapped in quotes instead.
                designerParent.Content.Properties["Worksheet"].Value = sheetName_LangType ? RuleBase.convertExpression(sheetName, contex, options.ParentResult) : $"\"{sheetName}\"";
            }

            // Range
            var (rangeString, rangeString_LangType) = getAttributeOrInArgumentOrNull("Range", xBlock, contex, options.ParentResult);
            if (rangeString != null)
            {
                // An expression range is copied as it is, without convertExpression, while a
                // literal like A1:D20 becomes "A1:D20". A null range leaves the property at its
                // default.
                designerParent.Content.Properties["Range"].Value = rangeString_LangType ? rangeString : $"\"{rangeString}\"";
            }

            // DataTable
            var resultArg = xBlock.GetAttributeOrOutArgumentOrNull("DataTable", contex.LangReference).Item1;
            // The output variable is converted even when it is null, and the result is assigned
            // without a null check.
            resultArg = RuleBase.convertExpression(resultArg, contex, options.ParentResult);
            // Result is the target variable that receives the table read from the sheet.
            designerParent.Content.Properties["Result"].Value = resultArg;

            // AddHeaders
            designerParent.Content.Properties["HasHeaders"].Value = xBlock.GetAttribute("AddHeaders");

            // Parent links the new block to the enclosing result so that later lookups, such as
            // searches for a loop, can walk up the tree.
            var operationConvertResult = new RuleConvertResult()
            {
                HeadItem = designerParent,
                Parent = options.ParentResult
            };

            _setDisplayName(operationConvertResult, xBlock);
            return operationConvertResult;
        }
    }
}
