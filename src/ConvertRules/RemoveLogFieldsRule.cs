/*
 * Converts a remove-log-fields activity into an OrchRemoveLogFields item. It walks the InArgument
 * entries of the Fields list, converts each one to a text value, and joins them into a single
 * comma-separated Fields property.
 */
using System.Collections.Generic;
using System.Linq;
using Helpers;
using SherpaCore.Models;
using UiPathCnv.Business.UiPath.Models;
namespace UiPathCnv.Business.ConvertRules
{
  internal class RemoveLogFieldsRule : Rule<RemoveLogFieldsRule>
  {
    protected override RuleConvertResult _convert(XBlock xBlock, ConvertContext contex, in OptionalContext options)
    {
      _checkIsRuleMatched(in xBlock);
      DesignerItem designerItem = DesignerItem.Create(contex.BlocksPalette, "OrchRemoveLogFields");
      // Path: RemoveLogFields.Fields, then List, then every InArgument child, in document order.
      IEnumerable<XBlock> arguments = xBlock.FindInChildren("RemoveLogFields.Fields").FindInChildren("List")
        .FindAllInChildren("InArgument");
      List<string> fields = new List<string>();
      foreach (XBlock x in arguments)
      {
        (DiagramProperty.TypeInfo type, object value, _) = convertValue(in x, contex, options.ParentResult);
        // Every field must convert to Text; any other type fails the assertion.
        Should.True(() => type.Name == "Text");
        // Example: fields a and b become "a", "b", each value as convertValue gives it (a
        // constant already quoted).
        fields.Add(value.ToString());
      }
      // An empty list gives an empty Fields value.
      designerItem.Content.Properties["Fields"].Value = string.Join(", ", fields);
      RuleConvertResult ruleConvertResult = new RuleConvertResult
      {
        HeadItem = designerItem,
        Parent = options.ParentResult
      };
      _setDisplayName(in ruleConvertResult, in xBlock);
      return ruleConvertResult;
    }
  }
}
