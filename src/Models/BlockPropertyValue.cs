using SherpaCore.Models;

namespace UiPathCnv.Business.Models
{
    /// <summary>
    /// Named form of the (argumentValue, isVariable, typeInfo) tuple that XBlock.GetAttributeOrOutArgumentOrNull returns.
    /// </summary>
    public readonly record struct BlockPropertyValue(string Item1, bool Item2, DiagramProperty.TypeInfo Item3)
    {
        public static implicit operator BlockPropertyValue((string argumentValue, bool isVariable, DiagramProperty.TypeInfo typeInfo) t)
            => new(t.argumentValue, t.isVariable, t.typeInfo);
    }
}
