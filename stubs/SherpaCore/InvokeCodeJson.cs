// Stand-in for the designer's model library (SherpaCore), written from this project's callers:
// the configuration of the "InvokeCSharpCode" block.
using Newtonsoft.Json;
using SherpaCore.Models;

namespace SherpaCore;

/// <summary>
/// The code of an InvokeCSharpCode block and the designer variables bound to its arguments.
/// </summary>
public class InvokeCodeJson
{
    public string Language { get; private set; } = nameof(ExpressionLangEm.CSharp);
    public string Code { get; set; }
    public List<CodeVariable> Variables { get; } = [];

    /// <summary>
    /// Returns a new configuration, holding this one's code, to which the variables are added.
    /// </summary>
    public InvokeCodeJson Initialize() => new() { Code = Code ?? string.Empty };

    /// <summary>
    /// Binds the code's argument <paramref name="key"/> to the designer variable <paramref name="variableName"/>.
    /// </summary>
    public void AddVariable(ExpressionLangEm lang, string variableName, string key, string direction, string argType)
    {
        Language = lang.ToString();
        Variables.Add(new CodeVariable(variableName, key, direction, argType));
    }

    /// <summary>
    /// The configuration as JSON, escaped for a double-quoted designer string: quotes, '$' and '`' get a backtick.
    /// </summary>
    public string Serialize() =>
        JsonConvert.SerializeObject(this).Replace("`", "``").Replace("\"", "`\"").Replace("$", "`$");

    public record CodeVariable(string Variable, string Argument, string Direction, string Type);
}
