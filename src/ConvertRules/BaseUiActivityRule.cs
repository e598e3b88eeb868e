/*
 * Helpers shared by the rules that convert UI automation activities. They find the process ID of
 * the application a step runs in, build the target selector, copy delay and timeout values onto a
 * designer item, and turn key names into virtual-key codes. A rule's _convert usually calls
 * _getSelectorAndProcessID or _getProcessIdOrNull first, and _setCommonProperties after it has
 * filled its own properties. The key map is built in the static constructor. Static fields of a
 * generic class are separate for each type argument, so every derived rule type gets its own copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SherpaCore;
using SherpaCore.Models;
using UiPathCnv.Business.UiPath.Models;
using System.Linq.Expressions;
using Helpers;
namespace UiPathCnv.Business.ConvertRules
{
  internal abstract class BaseUiActivityRule<TRule> : Rule<TRule> where TRule : IConvertRule
  {
    private const string defaultUipDelayBefore = "200";
    private const string defaultUipDelayAfter = "300";
    private static readonly IReadOnlyDictionary<string, VirtualKeyCodeEm> uipKeysToVkeysDic;
    /// <summary>
    /// Maps a key name to bracketed virtual-key text, with a + or - prefix when isPlus is true or
    /// false. Example: if "enter" maps to Enter, isPlus true gives "[+Enter]" and null gives
    /// "[Enter]". A name not in the map gives "[Unknown key: name]" and does not throw.
    /// </summary>
    protected static string convertUipKey(in string uipKey, bool? isPlus = null)
    {
      return (!uipKeysToVkeysDic.ContainsKey(uipKey)) ? ("[Unknown key: " + uipKey + "]") : $"[{((!isPlus.HasValue) ? "" : (isPlus.Value ? "+" : "-"))}{uipKeysToVkeysDic[uipKey]}]";
    }
    /// <summary>
    /// True when the PropertiesConstants nested type named after the item's internal name declares
    /// a public static field with this name, inherited ones included. The internal name must match
    /// a nested type, because GetNestedType returns null otherwise.
    /// </summary>
    protected static bool hasProperty(DesignerItem item, in string propertyName) => typeof(PropertiesConstants).GetNestedType(item.Content.InternalName).GetField(propertyName, BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy) != null;
    /// <summary>
    /// Returns the ProcessID of the launch item that opened the window named by the activity, or
    /// else the ProcessID of the nearest launch item above it; returns null when neither exists.
    /// </summary>
    protected string _getProcessIdOrNull(in XBlock xBlock, in ConvertContext contex, in RuleConvertResult parentResult, in string windowAttrName = null)
    {
      string contextSpecificWindow = null;
      string windowAttrValue = getAttributeOrInArgumentOrNull(windowAttrName ?? ("UseWindow"), xBlock, contex, parentResult, false).Expression;
      if (windowAttrValue != null)
      {
        // First choice: the launch item tied to this exact window expression.
        DesignerItem openApp = OpenApplicationRule.GetOpenLaunchAppByWindowOrNull(parentResult, windowAttrValue);
        if (openApp != null)
        {
          contextSpecificWindow = openApp.Content.Properties["ProcessID"].Value;
        }
      }
      // Fallback when there is no window value or no launch item matches it.
      if (contextSpecificWindow == null)
      {
        DesignerItem openApp2 = OpenApplicationRule.GetNearestLaunchAppOrNull(parentResult);
        if (openApp2 != null)
        {
          contextSpecificWindow = openApp2.Content.Properties["ProcessID"].Value;
        }
      }
      return contextSpecificWindow;
    }
    /// <summary>
    /// Reads the Selector attribute of the Target child under "&lt;Name&gt;.Target". When the step
    /// sits inside an open-application result, the method prefixes that application's selector and
    /// takes its ProcessID; otherwise processId stays null.
    /// </summary>
    protected (string selector, string processId) _getSelectorAndProcessID(in XBlock xBlock, in RuleConvertResult parentResult)
    {
      OpenApplicationConvertResult nearestOpenApplicationResultOrNull = OpenApplicationRule.GetNearestOpenApplicationResultOrNull(in parentResult);
      XBlock step = xBlock.FindInChildren(base.Name + ".Target").FindInChildren("Target");
      (string selector, string processId) = (step.GetAttribute("Selector"), (string)null);
      if (nearestOpenApplicationResultOrNull != null)
      {
        // Example: app selector A and target selector B become "A", a newline, then "B", so the
        // window part comes first.
        selector = nearestOpenApplicationResultOrNull.UiPathSelector + Environment.NewLine + selector;
        DesignerItem openApp = nearestOpenApplicationResultOrNull.Results.First().HeadItem;
        Expression<Func<bool>> expression = (() => openApp.Content.InternalName == "LaunchApp");
        // The enclosing open-application result must start with a LaunchApp item, since only that
        // item's ProcessID is read next.
        Should.True(in expression);
        processId = openApp.Content.Properties["ProcessID"].Value;
      }
      // Conversion runs on the combined text, so the prefixed window selector is converted too.
      selector = convertSelector(in selector);
      return (selector: selector, processId: processId);
    }
    protected void _setWaitTimeProperty(in DesignerItem item, in XBlock xBlock, in ConvertContext contex, in RuleConvertResult parentResult)
    {
      string timeout = getAttributeOrInArgumentOrNull("TimeoutMS", xBlock, contex, parentResult).Expression;
      // A missing TimeoutMS falls back to defaultUipTimeout, so WaitTime is always set.
      item.Content.Properties["WaitTime"].Value = ((timeout == null) ? defaultUipTimeout : timeout);
    }
    /// <summary>
    /// DelayBefore maps to DelayBefore and DelayMS maps to DelayAfter. Each is written only when
    /// present, so an absent value leaves whatever DesignerItem.Create set.
    /// </summary>
    protected void _setCommonProperties(in DesignerItem item, in XBlock xBlock, in ConvertContext contex, in RuleConvertResult parentResult)
    {
      (string delayBefore, string delayAfter) = (getAttributeOrInArgumentOrNull("DelayBefore", xBlock, contex, parentResult).Expression, getAttributeOrInArgumentOrNull("DelayMS", xBlock, contex, parentResult).Expression);
      if (delayBefore != null)
      {
        item.Content.Properties["DelayBefore"].Value = delayBefore;
      }
      if (delayAfter != null)
      {
        item.Content.Properties["DelayAfter"].Value = delayAfter;
      }
      // Only item types that declare WaitTime get it, so no missing property is ever indexed.
      if (hasProperty(item, "WaitTime"))
      {
        _setWaitTimeProperty(in item, in xBlock, in contex, in parentResult);
      }
    }
    /// <summary>
    /// Builds the case-insensitive map from UipNameAttribute names to VirtualKeyCodeEm values, with
    /// throwOnError set to false.
    /// </summary>
    static BaseUiActivityRule()
    {
      Func<UipNameAttribute, string> valueSelector = (UipNameAttribute a) => a.Name;
      StringComparer ignoreCase = StringComparer.OrdinalIgnoreCase;
      bool throwOnError = false;
      uipKeysToVkeysDic = EnumTools.GetNamesEnumsDic<VirtualKeyCodeEm, UipNameAttribute>(valueSelector, ignoreCase, throwOnError);
    }
  }
}
