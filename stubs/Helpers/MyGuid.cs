// Stand-in for the designer's helper library (namespace Helpers), written from this project's callers.
using System.Buffers.Binary;

namespace Helpers;

/// <summary>
/// Deterministic ID source: a counter turned into a Guid (00000000-0000-0000-0000-000000000001, …),
/// unique within a run and restarted by <see cref="Reset"/>, so the same input gives the same IDs.
/// </summary>
public static class MyGuid
{
    private static long _counter;

    /// <summary>Restarts the sequence; the next <see cref="NewGuid"/> returns …0001 again.</summary>
    public static void Reset() => Interlocked.Exchange(ref _counter, 0);

    /// <summary>The next ID of the sequence (thread-safe).</summary>
    public static Guid NewGuid()
    {
        Span<byte> bytes = stackalloc byte[16];
        BinaryPrimitives.WriteInt64BigEndian(bytes[8..], Interlocked.Increment(ref _counter));
        return new Guid(bytes, bigEndian: true);
    }
}
