using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace TaldeLix.Core.Serializers.Jsons;

/// <summary>
/// High-performance cache for type-related operations like type IDs, type names, and property info.
/// Optimized for fast serialization/deserialization scenarios.
/// </summary>
public static class TypeCache
{
    /// <summary>
    /// Starts at zero and is only ever incremented, so the first type registered gets id 1 and no
    /// type ever gets 0.
    /// </summary>
    private static int _typeIdCounter = 0;

    private static readonly ConcurrentDictionary<Type, string> TypeNameCache = new();
    /// <summary>
    /// Property arrays are built once per type and shared; callers must not modify the returned
    /// array.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, CachedPropertyInfo[]> CachedPropertyInfoCache = new();
    private static readonly ConcurrentDictionary<Type, int> TypeIdCache = new();
    
    /// <summary>
    /// Get or assign incremental type ID (1, 2, 3...) - fits in byte if < 255.
    /// Used for semantic ID generation in reference resolution.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int GetTypeId(Type t) => 
        TypeIdCache.GetOrAdd(t, _ => Interlocked.Increment(ref _typeIdCounter));
    
    /// <summary>
    /// Combines numeric TypeId with object ID to create a semantic long ID.
    /// Layout: [16 bits TypeId][48 bits ObjectId]
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long CreateSemanticId(int typeId, long objectId) =>
        ((long)typeId << 48) | (objectId & 0x0000FFFFFFFFFFFF);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static string GetTypeName(Type t) => TypeNameCache.GetOrAdd(t, type => type.Name);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static CachedPropertyInfo[] GetCachedProperties(Type t)
    {
        // GetOrAdd may run the factory more than once under contention, but only one array is
        // stored and returned to every caller.
        return CachedPropertyInfoCache.GetOrAdd(t, type =>
        {
            var props = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            var result = new CachedPropertyInfo[props.Length];
            for (int i = 0; i < props.Length; i++)
                result[i] = new CachedPropertyInfo(props[i]);
            return result;
        });
    }

    /// <summary>
    /// Puts an ID into a long value.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long IdToLong(object idValue) => idValue switch
    {
        int i => i,
        long l => l,
        Guid g => GuidToLong(g),
        short s => s,
        byte b => b,
        uint u => u,
        ulong ul => (long)ul,
        ushort us => us,
        sbyte sb => sb,
        _ => throw new NotSupportedException($"ID type '{idValue.GetType().Name}' is not supported for semantic ID generation.")
    };

    /// <summary>
    /// Generic conversion to long.
    /// Uses bit-casting to avoid boxing.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long IdToLong<TId>(TId id) where TId : struct
    {
        // Each typeof comparison is a JIT-time constant for value-type TId, so only the matching
        // branch survives per instantiation and no boxing occurs.
        if (typeof(TId) == typeof(int)) return Unsafe.As<TId, int>(ref id);
        if (typeof(TId) == typeof(long)) return Unsafe.As<TId, long>(ref id);
        if (typeof(TId) == typeof(Guid)) return GuidToLong(Unsafe.As<TId, Guid>(ref id));
        if (typeof(TId) == typeof(short)) return Unsafe.As<TId, short>(ref id);
        if (typeof(TId) == typeof(byte)) return Unsafe.As<TId, byte>(ref id);
        if (typeof(TId) == typeof(uint)) return Unsafe.As<TId, uint>(ref id);
        // Values above long.MaxValue wrap to negative numbers; only the low 48 bits reach the
        // semantic id anyway.
        if (typeof(TId) == typeof(ulong)) return (long)Unsafe.As<TId, ulong>(ref id);
        if (typeof(TId) == typeof(ushort)) return Unsafe.As<TId, ushort>(ref id);
        if (typeof(TId) == typeof(sbyte)) return Unsafe.As<TId, sbyte>(ref id);

        // Fallback to boxing for unknown structs (enums will fall here)
        return IdToLong((object)id);
    }

    /// <summary>
    /// XORs the two 64-bit halves of the Guid to create a fingerprint.
    /// Uses zero-allocation span access.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long GuidToLong(Guid guid)
    {
        // Guid is always 16 bytes, so TryWriteBytes cannot fail here and its result is not
        // checked.
        Span<byte> buffer = stackalloc byte[16];
        guid.TryWriteBytes(buffer);
        return BitConverter.ToInt64(buffer) ^ BitConverter.ToInt64(buffer[8..]);
    }
}
