using Newtonsoft.Json;
using System.Buffers;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using TaldeLix.Core.Helpers;
using TaldeLix.Core.Interfaces;
using TaldeLix.Core.Serializers.Binaries;
using TaldeLix.Core.Serializers.Jsons;

namespace TaldeLix.Core.Extensions;

public static class SerializeObjectExtensions
{
    /// <summary>
    /// SharedContractResolver: UnifiedMergeContractResolver — tüm JSON operasyonları bu resolver'ı paylaşır.
    /// EmptyContextDict: statik singleton, context dict hiç değişmiyor.
    /// </summary>
    private static readonly UnifiedMergeContractResolver SharedContractResolver = new();
    /// <summary>
    /// Shared empty context; nothing in this class adds to it, so one instance serves every
    /// settings object.
    /// </summary>
    private static readonly Dictionary<object, object> EmptyContextDict = [];

    /// <summary>
    /// A new settings object is built on every read, so callers may change it freely; the resolver
    /// and context dictionary inside are shared statics and must not be mutated.
    /// </summary>
    public static JsonSerializerSettings Options => new()
    {
        ContractResolver = SharedContractResolver,
        Context = new StreamingContext(StreamingContextStates.All, EmptyContextDict),
        PreserveReferencesHandling = PreserveReferencesHandling.Objects,
        ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        ReferenceResolverProvider = () => new HybridReferenceResolver(false, 64),
        NullValueHandling = NullValueHandling.Ignore,
        MetadataPropertyHandling = MetadataPropertyHandling.ReadAhead,
        Formatting = Formatting.None
    };

    /// <summary>
    /// JSON serialization using AcJsonSerializer (high-performance).
    /// To change serialization options, use AcSerializerOptions.DefaultJsonOptions.
    /// </summary>
    public static string ToJson<T>(this T source) => AcJsonSerializer.Serialize(source);

    /// <summary>
    /// JSON serialization with custom options.
    /// </summary>
    public static string ToJson<T>(this T source, AcJsonSerializerOptions options) => AcJsonSerializer.Serialize(source, in options);

    /// <summary>
    /// JSON serialization for IQueryable using AcJsonSerializer (high-performance).
    /// To change serialization options, use AcSerializerOptions.DefaultJsonOptions.
    /// </summary>
    public static string ToJson<T>(this IQueryable<T> source) where T : class, IAcSerializableToJson => AcJsonSerializer.Serialize(source);

    /// <summary>
    /// JSON serialization for IQueryable with custom options.
    /// </summary>
    public static string ToJson<T>(this IQueryable<T> source, AcJsonSerializerOptions options) where T : class, IAcSerializableToJson => AcJsonSerializer.Serialize(source, in options);

    /// <summary>
    /// JSON serialization for IEnumerable using AcJsonSerializer (high-performance).
    /// To change serialization options, use AcSerializerOptions.DefaultJsonOptions.
    /// </summary>
    public static string ToJson<T>(this IEnumerable<T> source) where T : class, IAcSerializableToJson => AcJsonSerializer.Serialize(source);

    /// <summary>
    /// JSON serialization for IEnumerable with custom options.
    /// </summary>
    public static string ToJson<T>(this IEnumerable<T> source, AcJsonSerializerOptions options) where T : class, IAcSerializableToJson => AcJsonSerializer.Serialize(source, in options);

    // ============= JSON DESERIALIZE (AcJsonDeserializer) =============

    /// <summary>
    /// JSON deserialization using AcJsonDeserializer (high-performance).
    /// </summary>
    public static T JsonTo<T>(this string json)
    {
        // JSON string olarak serialize edilmiş olabilir (koleksiyonlar için)
        json = JsonUtilities.UnwrapJsonString(json);
        // The text is unwrapped first because a collection may arrive serialized as a JSON string
        // literal; skipping this would hand a quoted string to the typed deserializer.
        return AcJsonDeserializer.Deserialize<T>(json);
    }

    /// <summary>
    /// JSON deserialization with custom options using AcJsonDeserializer.
    /// </summary>
    public static T JsonTo<T>(this string json, AcJsonSerializerOptions options)
    {
        json = JsonUtilities.UnwrapJsonString(json);
        return AcJsonDeserializer.Deserialize<T>(json, in options);
    }

    // ============= UTF-8 SPAN DESER =============

    /// <summary>
    /// UTF-8 JSON bytes → T deserialization.
    /// String'e çevrim YOK. UnwrapJsonString YOK (zaten string değil, JSON bytes).
    /// </summary>
    public static T JsonTo<T>(this ReadOnlySpan<byte> utf8Json)
        => AcJsonDeserializer.Deserialize<T>(utf8Json);

    /// <summary>
    /// UTF-8 JSON bytes + custom options → T deserialization. <see cref="JsonTo{T}(System.ReadOnlySpan{byte})"/>.
    /// </summary>
    public static T JsonTo<T>(this ReadOnlySpan<byte> utf8Json, AcJsonSerializerOptions options)
        => AcJsonDeserializer.Deserialize<T>(utf8Json, in options);

    /// <summary>
    /// byte[] kolaylık overload'ı → ReadOnlySpan&lt;byte&gt; karşılığı.
    /// </summary>
    public static T JsonTo<T>(this byte[] utf8Json)
        => AcJsonDeserializer.Deserialize<T>(utf8Json.AsSpan());

    /// <summary>
    /// byte[] + custom options kolaylık overload'ı.
    /// </summary>
    public static T JsonTo<T>(this byte[] utf8Json, AcJsonSerializerOptions options)
        => AcJsonDeserializer.Deserialize<T>(utf8Json.AsSpan(), in options);

    // ============= TYPELESS DESER (string → object?) =============

    /// <summary>
    /// JSON string → runtime Type tipinde object.
    /// </summary>
    public static object? JsonTo(this string json, Type toType)
    {
        json = JsonUtilities.UnwrapJsonString(json);
        return AcJsonDeserializer.Deserialize(json, toType);
    }

    /// <summary>
    /// JSON string → runtime Type tipinde object + custom options.
    /// </summary>
    public static object? JsonTo(this string json, Type toType, AcJsonSerializerOptions options)
    {
        json = JsonUtilities.UnwrapJsonString(json);
        return AcJsonDeserializer.Deserialize(json, in toType, in options);
    }

    /// <summary>
    /// Mevcut instance'a JSON'u populate et.
    /// </summary>
    public static void JsonTo(this string json, object target)
    {
        json = JsonUtilities.UnwrapJsonString(json);
        AcJsonDeserializer.Populate(json, target);
    }

    /// <summary>
    /// Mevcut instance'a JSON'u populate et (custom options ile).
    /// </summary>
    public static void JsonTo(this string json, object target, AcJsonSerializerOptions options)
    {
        json = JsonUtilities.UnwrapJsonString(json);
        AcJsonDeserializer.Populate(json, target, in options);
    }

    // ============= AN SERIALIZE/DESERIALIZE (JSON or Binary) =============

    /// <summary>
    /// Unified serialization: JSON → string (UTF-16), Binary → byte[].
    /// </summary>
    public static object ToAny<T>(this T source, AcSerializerOptions options)
    {
        // Anything other than Json falls to the binary branch, and the options object must then
        // actually be an AcBinarySerializerOptions or the cast throws InvalidCastException.
        if (options.SerializerType == AcSerializerType.Json)
            return source.ToJson((AcJsonSerializerOptions)options);
        else
            return source.ToBinary((AcBinarySerializerOptions)options);
    }

    /// <summary>
    /// Unified deserialization: object (JSON string) → T, byte[] (binary) → T (generic versiyon).
    /// </summary>
    public static T AnyTo<T>(this object data, AcSerializerOptions options)
    {
        // The data type must match the options: a string for Json, a byte[] otherwise; a mismatch
        // throws InvalidCastException. The binary branch ignores the options and uses defaults.
        if (options.SerializerType == AcSerializerType.Json)
            return ((string)data).JsonTo<T>((AcJsonSerializerOptions)options);
        else
            return ((byte[])data).BinaryTo<T>();
    }

    /// <summary>
    /// Unified deserialization with dynamic Type: object (JSON string) → T, byte[] (binary) → T.
    /// </summary>
    public static object AnyTo(this object data, Type targetType, AcSerializerOptions options)
    {
        // Same contract as the generic AnyTo: string for Json, byte[] for binary, binary options
        // ignored.
        if (options.SerializerType == AcSerializerType.Json)
            return ((string)data).JsonTo(targetType, (AcJsonSerializerOptions)options);
        else
            return ((byte[])data).BinaryTo(targetType);
    }

    /// <summary>
    /// Unified populate: mevcut T instance'ına populate et, JSON veya Binary.
    /// </summary>
    public static void AnyTo<T>(this object data, T target, AcSerializerOptions options) where T : class
    {
        // For binary this is a plain populate; use AnyToMerge for additive behaviour on the binary
        // side.
        if (options.SerializerType == AcSerializerType.Json)
            ((string)data).JsonTo(target!, (AcJsonSerializerOptions)options);
        else
            ((byte[])data).BinaryTo(target);
    }

    /// <summary>
    /// Unified additive populate: JSON → populate, Binary → merge.
    /// </summary>
    public static void AnyToMerge<T>(this object data, T target, AcSerializerOptions options) where T : class
    {
        // JSON has no separate merge path here, so the JSON branch is the same populate as AnyTo;
        // only binary merges additively.
        if (options.SerializerType == AcSerializerType.Json)
            ((string)data).JsonTo(target, (AcJsonSerializerOptions)options);
        else
            ((byte[])data).BinaryToMerge(target);
    }


    // ============= AC BINARY =============

    /// <summary>
    /// PUBLIC API: TaldeLix Binary serialize.
    /// </summary>
    public static byte[] ToBinary<T>(this T source)
        => AcBinarySerializer.Serialize(source);

    /// <summary>
    /// PUBLIC API: TaldeLix Binary serialize with options.
    /// </summary>
    public static byte[] ToBinary<T>(this T source, AcBinarySerializerOptions options)
        => AcBinarySerializer.Serialize(source, options);

    /// <summary>
    /// ZERO-COPY: Serialize directly into any IBufferWriter (ArrayBufferWriter, HTTP response body, etc.)
    /// </summary>
    public static void ToBinary<T>(this T source, IBufferWriter<byte> writer)
        => AcBinarySerializer.Serialize(source, writer, AcBinarySerializerOptions.Default);

    /// <summary>
    /// PUBLIC API: TaldeLix Binary serialize directly into IBufferWriter with custom options.
    /// </summary>
    public static void ToBinary<T>(this T source, IBufferWriter<byte> writer, AcBinarySerializerOptions options)
        => AcBinarySerializer.Serialize(source, writer, options);

    // ============= BINARY SIZE CALCULATION =============

    /// <summary>
    /// Get the exact byte size of an object when serialized with AcBinary.
    /// Useful for buffer pre-allocation or size estimation.
    /// </summary>
    public static int GetBinarySize<T>(this T source)
        => AcBinarySerializer.GetSerializedSize(source, AcBinarySerializerOptions.Default);

    /// <summary>
    /// Get the exact byte size with options.
    /// </summary>
    public static int GetBinarySize<T>(this T source, AcBinarySerializerOptions options)
        => AcBinarySerializer.GetSerializedSize(source, options);

    // ============= BINARY DESERIALIZE =============

    /// <summary>
    /// Deserialize AcBinary format back to typed object.
    /// </summary>
    public static T BinaryTo<T>(this byte[] data)
        => AcBinaryDeserializer.Deserialize<T>(data);

    /// <summary>
    /// Deserialize AcBinary format from ReadOnlySpan&lt;byte&gt; — zero-copy.
    /// </summary>
    public static T BinaryTo<T>(this ReadOnlySpan<byte> data)
        => AcBinaryDeserializer.Deserialize<T>(data);

    /// <summary>
    /// Deserialize AcBinary format from ReadOnlyMemory&lt;byte&gt; — zero-copy, no ToArray().
    /// </summary>
    public static T BinaryTo<T>(this ReadOnlyMemory<byte> data)
        => AcBinaryDeserializer.Deserialize<T>(data.Span);

    /// <summary>
    /// Deserialize AcBinary format to specified type (non-generic version).
    /// byte[] array input — delegates to ReadOnlySpan overload.
    /// </summary>
    public static object BinaryTo(this byte[] data, Type targetType)
        => AcBinaryDeserializer.Deserialize(data.AsSpan(), targetType);

    /// <summary>
    /// Deserialize AcBinary format from ReadOnlySpan&lt;byte&gt; to specified type — zero-copy.
    /// </summary>
    public static object BinaryTo(this ReadOnlySpan<byte> data, Type targetType)
        => AcBinaryDeserializer.Deserialize(data, targetType);

    /// <summary>
    /// Deserialize AcBinary format from ReadOnlyMemory&lt;byte&gt; to specified type — zero-copy.
    /// </summary>
    public static object BinaryTo(this ReadOnlyMemory<byte> data, Type targetType)
        => AcBinaryDeserializer.Deserialize(data.Span, targetType);

    /// <summary>
    /// Populate an existing object instance with AcBinary data (byte[] array input).
    /// </summary>
    public static void BinaryTo<T>(this byte[] data, T target) where T : class
        => AcBinaryDeserializer.Populate(data, target);

    /// <summary>
    /// Populate an existing object instance with AcBinary data from ReadOnlySpan&lt;byte&gt;.
    /// </summary>
    public static void BinaryTo<T>(this ReadOnlySpan<byte> data, T target) where T : class
        => AcBinaryDeserializer.Populate(data, target);

    /// <summary>
    /// Populate an existing object instance with AcBinary data from ReadOnlyMemory&lt;byte&gt; — zero-copy.
    /// </summary>
    public static void BinaryTo<T>(this ReadOnlyMemory<byte> data, T target) where T : class
        => AcBinaryDeserializer.Populate(data.Span, target);

    /// <summary>
    /// Additively merge AcBinary data into an existing target instance.
    /// </summary>
    public static void BinaryToMerge<T>(this byte[] data, T target) where T : class
        => AcBinaryDeserializer.PopulateMerge(data.AsSpan(), target);

    /// <summary>
    /// Additively merge AcBinary data from ReadOnlySpan&lt;byte&gt; into target — zero-copy.
    /// </summary>
    public static void BinaryToMerge<T>(this ReadOnlySpan<byte> data, T target) where T : class
        => AcBinaryDeserializer.PopulateMerge(data, target);

    /// <summary>
    /// Additively merge AcBinary data from ReadOnlyMemory&lt;byte&gt; into target — zero-copy.
    /// </summary>
    public static void BinaryToMerge<T>(this ReadOnlyMemory<byte> data, T target) where T : class
        => AcBinaryDeserializer.PopulateMerge(data.Span, target);


    /// <summary>
    /// Deep copy by binary round trip, so TDestination may differ from the source type as long as
    /// the binary layout maps onto it. Null source gives null.
    /// </summary>
    public static TDestination? CloneTo<TDestination>(this object? src) where TDestination : class
    {
        if (src == null) return null;
        // Stateless: writer yerel
        var writer = new ArrayBufferWriter<byte>(256);
        // The writer is local to each call, so concurrent clones share no buffer; 256 bytes is
        // only the starting capacity and it grows as needed.
        AcBinarySerializer.Serialize(src, writer, AcBinarySerializerOptions.Default);
        return AcBinaryDeserializer.Deserialize<TDestination>(writer.WrittenSpan);
    }


    /// <summary>
    /// src'yi binary serialize edip target'a populate eder.
    /// Stateless — ArrayBufferWriter yerel oluşturulur.
    /// </summary>
    public static void CopyTo(this object? src, object target)
    {
        // A null source leaves the target untouched instead of clearing it.
        if (src == null) return;

        // Stateless: writer yerel
        var writer = new ArrayBufferWriter<byte>(256);
        AcBinarySerializer.Serialize(src, writer, AcBinarySerializerOptions.Default);
        // Populates in place, so target keeps its identity and any members the data does not
        // carry.
        AcBinaryDeserializer.Populate(writer.WrittenSpan, target);
    }
}
