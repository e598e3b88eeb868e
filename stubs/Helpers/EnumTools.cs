// Stand-in for the designer's helper library (namespace Helpers), written from this project's callers.
using System.Reflection;

namespace Helpers;

/// <summary>Enum helpers.</summary>
public static class EnumTools
{
    /// <summary>The member named exactly <paramref name="name"/>; throws <see cref="ArgumentException"/> for an unknown name.</summary>
    public static TEnum ToEnum<TEnum>(string name) where TEnum : struct, Enum =>
        ToEnumOrNull<TEnum>(name) ?? throw new ArgumentException($"'{name}' is not a member of {typeof(TEnum).Name}.", nameof(name));

    /// <summary>The member named exactly <paramref name="name"/>, or null (numbers are not accepted).</summary>
    public static TEnum? ToEnumOrNull<TEnum>(string name) where TEnum : struct, Enum =>
        Enum.GetNames<TEnum>().Contains(name) ? Enum.Parse<TEnum>(name) : null;

    /// <summary>
    /// Maps <paramref name="valueSelector"/> of every <typeparamref name="TAttribute"/> on every enum member
    /// (several per member when the attribute allows multiple) to that member. A duplicate or null key
    /// throws when <paramref name="throwOnError"/> is true and is skipped (first one wins) otherwise.
    /// </summary>
    public static IReadOnlyDictionary<string, TEnum> GetNamesEnumsDic<TEnum, TAttribute>(Func<TAttribute, string> valueSelector, IEqualityComparer<string> comparer, bool throwOnError)
        where TEnum : struct, Enum
        where TAttribute : Attribute
    {
        var result = new Dictionary<string, TEnum>(comparer);
        foreach (var field in typeof(TEnum).GetFields(BindingFlags.Public | BindingFlags.Static))
        {
            var value = (TEnum)field.GetValue(null);
            foreach (var attribute in field.GetCustomAttributes<TAttribute>(inherit: false))
            {
                var key = valueSelector(attribute);
                if (throwOnError) result.Add(key, value);
                else if (key != null) result.TryAdd(key, value);
            }
        }
        return result;
    }
}
