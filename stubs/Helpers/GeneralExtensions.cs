// Stand-in for the designer's helper library (namespace Helpers), written from this project's callers.
namespace Helpers;

/// <summary>Small general-purpose extensions.</summary>
public static class GeneralExtensions
{
    /// <summary>Returns <paramref name="func"/>(<paramref name="obj"/>), for use after <c>?.</c>.</summary>
    public static TResult Let<T, TResult>(this T obj, Func<T, TResult> func) => func(obj);

    /// <summary>Runs <paramref name="action"/> on every item.</summary>
    public static void ForEachMe<T>(this IEnumerable<T> source, Action<T> action)
    {
        foreach (var item in source) action(item);
    }

    /// <summary>Inserts <paramref name="item"/> into a list sorted by <paramref name="comparer"/>, after any equal items.</summary>
    public static void AddSorted<T>(this List<T> list, T item, IComparer<T> comparer) =>
        list.Insert(list.FindLastIndex(x => comparer.Compare(x, item) <= 0) + 1, item);
}
