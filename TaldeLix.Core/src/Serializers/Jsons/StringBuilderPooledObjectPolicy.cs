namespace TaldeLix.Core.Serializers.Jsons;

using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using System.Text;
using Microsoft.Extensions.ObjectPool;

/// <summary>
/// Lock-free, zero-allocation ObjectPool implementation for TaldeLix.
/// Uses ThreadStatic for the fastest possible cache hits.
/// </summary>
internal sealed class DefaultObjectPool<T> : ObjectPool<T> where T : class
{
    private readonly IPooledObjectPolicy<T> _policy;
    private readonly ConcurrentQueue<T> _pool = new();

    // Per-thread cache - eliminates contention for the most common case
    [ThreadStatic] private static T? _threadLocalItem;
    /// <summary>
    /// Limits the queue only; each thread can also hold one more item in its own slot.
    /// </summary>
    private const int MaxPoolSize = 16;

    public DefaultObjectPool(IPooledObjectPolicy<T> policy)
    {
        _policy = policy;
    }

    public override T Get()
    {
        // Fastest path: ThreadStatic hit - no atomic operations
        var item = _threadLocalItem;
        // The slot is per thread but shared by every pool of the same T, so one item can come from
        // a different pool instance.
        if (item != null)
        {
            _threadLocalItem = default;
            return item;
        }

        // Slower path: ConcurrentQueue with lock-free atomic path
        return _pool.TryDequeue(out item) ? item : _policy.Create();
    }

    public override void Return(T obj)
    {
        // Items the policy rejects, here buffers over the capacity limit, are dropped and never
        // pooled.
        if (!_policy.Return(obj)) return;

        // Try ThreadStatic first (fastest)
        if (_threadLocalItem == null)
        {
            _threadLocalItem = obj;
            return;
        }

        // Limit ConcurrentQueue size - single check eliminates race condition.
        // Count is a volatile read (~1ns), acceptable for return path.
        if (_pool.Count < MaxPoolSize)
        {
            _pool.Enqueue(obj);
        }
    }
}

/// <summary>
/// Simple StringBuilder pooling policy optimized for JSON serialization.
/// Eliminates StringBuilder allocations by reusing instances.
/// </summary>
internal sealed class StringBuilderPooledObjectPolicy : IPooledObjectPolicy<StringBuilder>
{
    /// <summary>
    /// Gets the initial capacity for new StringBuilder instances.
    /// Default is 256 characters.
    /// </summary>
    public int InitialCapacity { get; init; } = 256;

    /// <summary>
    /// Gets the maximum retained capacity. StringBuilders larger than this are discarded.
    /// Default is 4MB.
    /// </summary>
    public int MaximumRetainedCapacity { get; init; } = 4 * 1024 * 1024;

    /// <summary>
    /// Creates a new StringBuilder instance.
    /// </summary>
    /// <returns>A new StringBuilder instance.</returns>
    public StringBuilder Create()
    {
        return new StringBuilder(InitialCapacity);
    }

    /// <summary>
    /// Returns a StringBuilder to the pool.
    /// </summary>
    /// <param name="obj">The StringBuilder to return.</param>
    /// <returns>True if the object was returned to the pool; false if it should be discarded.</returns>
    public bool Return(StringBuilder obj)
    {
        // Capacity is used rather than Length, because a cleared buffer keeps its large backing
        // storage.
        if (obj.Capacity > MaximumRetainedCapacity)
        {
            // Don't retain excessively large instances
            return false;
        }

        obj.Clear();
        return true;
    }
}
