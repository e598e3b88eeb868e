/*
 * Shared helpers for the database rules read the connection string, provider, existing connection
 * and SQL text from an activity. They write these into properties of a designer item that the
 * derived rule has already created. Each helper writes only when its source value is found, and
 * each touches different property keys, so callers can apply several to one item. The generic
 * parameter only passes the rule type through to Rule.
 */
using System.Reflection;

using Helpers;

using SherpaCore;
using SherpaCore.Models;

using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business.ConvertRules;

internal abstract class BaseDatabaseRule<TRule> : Rule<TRule> where TRule : IConvertRule
{
    /// <summary>
    /// Looks for a public static field named propertyName, including inherited ones, on the nested
    /// type of PropertiesConstants whose name matches the item's internal name. Returns whether
    /// such a field exists.
    /// </summary>
    protected static bool hasProperty(DesignerItem item, in string propertyName) =>
        typeof(PropertiesConstants).GetNestedType(item.Content.InternalName).GetField(
            propertyName,
            BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy)
            is not null;

    /// <summary>
    /// Used by both query rules to fill QueryString from the activity's Sql value.
    /// </summary>
    protected void _setSqlProperty(in DesignerItem item, in XBlock xBlock, in ConvertContext contex, in RuleConvertResult parentResult)
    {
        (var sql, var isReference) = getAttributeOrInArgumentOrNull("Sql", xBlock, contex, parentResult);

        if (sql is not null)
        {
            // A referenced query drops leading @ characters; a literal query is quoted, its own
            // quotes doubled, e.g. SELECT 1 becomes "SELECT 1".
            item.Content.Properties["QueryString"].Value = isReference
                ? sql.TrimStart('@')
                : '"' + sql.Replace("\"", "\"\"") + '"';
        }
    }
    protected void _setExistingDbConnectionProperty(in DesignerItem item, in XBlock xBlock, in ConvertContext contex, in RuleConvertResult parentResult)
    {
        // The attribute is tried first. Only when it is absent is the in argument consulted; that
        // argument's name is the activity name followed by .ExistingDbConnection.
        string? dbconnection = xBlock.GetAttribute("ExistingDbConnection", false);

        dbconnection ??= xBlock.GetInArgumentOrNull(xBlock.ActivityName + ".ExistingDbConnection", contex.LangValue).argumentValue;

        if (dbconnection is not null)
        {
            // Square brackets around the connection expression are removed and it is converted before it is stored.
            dbconnection = dbconnection.UnwrapSqureBrakets().UnwrapedString;
            item.Content.Properties["Connection"].Value = convertExpression(dbconnection, contex, parentResult);
        }
    }
    protected void _setCommonProperties(in DesignerItem item, in XBlock xBlock, in ConvertContext contex, in RuleConvertResult parentResult)
    {
        (var value, var isReference) = getAttributeOrInArgumentOrNull("ConnectionString", xBlock, contex, parentResult);

        if (value is not null)
        {
            item.Content.Properties["ConnectionString"].Value = isReference
                ? value
                : '"' + value + '"';
        }

        (var providerName, var isProviderNameReference) = getAttributeOrInArgumentOrNull("ProviderName", xBlock, contex, parentResult);

        // Only literal provider names are mapped; a referenced provider leaves Provider unset.
        if (providerName is not null && !isProviderNameReference)
        {
            // Exact names are checked first, then case-insensitive substrings in the order listed.
            // So Oracle.ManagedDataAccess.Client becomes Oracle, a name containing both Oracle and
            // OleDb becomes Oracle, and any unmatched name falls back to SQL.
            providerName = providerName switch
            {
                "System.Data.Odbc" => "Odbc",
                "Microsoft.Data.SqlClient" => "SQL",
                "MySql.Data.MySqlClient" => "MySQL",
                { } v when v.Contains("Oracle", StringComparison.OrdinalIgnoreCase) => "Oracle",
                { } v when v.Contains("SQLite", StringComparison.OrdinalIgnoreCase) => "SQLite",
                { } v when v.Contains("Firebird", StringComparison.OrdinalIgnoreCase) => "Firebird",
                { } v when v.Contains("OleDb", StringComparison.OrdinalIgnoreCase) => "OleDb",
                { } v when v.Contains("PostgreSQL", StringComparison.OrdinalIgnoreCase) => "PostgreSQL",
                _ => "SQL"
            };

            item.Content.Properties["Provider"].Value = providerName;
        }
    }
}
