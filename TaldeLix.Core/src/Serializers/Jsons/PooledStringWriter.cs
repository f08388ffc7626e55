using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Extensions.ObjectPool;

namespace TaldeLix.Core.Serializers.Jsons;

/// <summary>
/// StringWriter that uses a pooled StringBuilder - eliminates allocation on every serialization.
/// This is a high-performance alternative to StringWriter for JSON serialization scenarios.
/// </summary>
internal sealed class PooledStringWriter : StringWriter
{
    /// <summary>
    /// Static, so every writer shares one pool; buffers over 4 MB are dropped rather than kept.
    /// </summary>
    private static readonly ObjectPool<StringBuilder> StringBuilderPool = 
        new DefaultObjectPool<StringBuilder>(new StringBuilderPooledObjectPolicy
        {
            InitialCapacity = 4096,    // Pre-allocate for JSON responses
            MaximumRetainedCapacity = 4 * 1024 * 1024 // Don't keep huge buffers
        });

    private readonly StringBuilder _pooledBuilder;
    private bool _disposed;

    private PooledStringWriter(StringBuilder sb) : base(sb)
    {
        _pooledBuilder = sb;
    }

    /// <summary>
    /// Rents a PooledStringWriter from the pool. Call Dispose() when done to return it.
    /// </summary>
    public static PooledStringWriter Rent()
    {
        var sb = StringBuilderPool.Get();
        // The policy already clears a buffer on return; this also clears one taken straight from
        // the pool.
        sb.Clear();
        return new PooledStringWriter(sb);
    }

    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            _disposed = true;
            // Returns the buffer at most once. The writer's GetStringBuilder() and ToString() read
            // this same buffer, so the text must be read before Dispose.
            StringBuilderPool.Return(_pooledBuilder);
        }
        base.Dispose(disposing);
    }
}
