// Stand-in for the designer's helper library (namespace Helpers), written from this project's callers.
namespace Helpers;

/// <summary>An undirected graph given by its edges.</summary>
public class UndirectedGraph<T>
{
    private readonly Dictionary<T, List<T>> adjacency = new();

    public UndirectedGraph(IEnumerable<(T, T)> edges)
    {
        foreach (var (a, b) in edges)
        {
            neighbours(a).Add(b);
            neighbours(b).Add(a);
        }
    }

    private List<T> neighbours(T vertex) =>
        adjacency.TryGetValue(vertex, out var list) ? list : adjacency[vertex] = new List<T>();

    /// <summary>The connected components, in order of first appearance of their vertices in the edges.</summary>
    public IReadOnlyList<HashSet<T>> Clusterization()
    {
        var clusters = new List<HashSet<T>>();
        var seen = new HashSet<T>();
        foreach (var start in adjacency.Keys)
        {
            if (!seen.Add(start)) continue;
            var cluster = new HashSet<T> { start };
            var queue = new Queue<T>([start]);
            while (queue.TryDequeue(out var vertex))
                foreach (var next in adjacency[vertex])
                    if (seen.Add(next))
                    {
                        cluster.Add(next);
                        queue.Enqueue(next);
                    }
            clusters.Add(cluster);
        }
        return clusters;
    }
}
