using TaldeLix.Core.Helpers;
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Numerics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using TaldeLix.Core.Serializers.Jsons;

namespace TaldeLix.Core.Serializers.Binaries;

/// <summary>
/// Binary serializer - OPTIMIZED for speed and compact size
/// </summary>
public static partial class AcBinarySerializer
{
    /// <summary>
    /// Built once per type on first use and shared across all threads and contexts; the accessors
    /// it holds are therefore shared too.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, BinaryTypeMetadata> TypeMetadataCache = new();
    private static readonly Encoding Utf8NoBom = new UTF8Encoding(false);

    // Cached Type references for fast comparison
    private static readonly Type StringType = typeof(string);
    private static readonly Type GuidType = typeof(Guid);
    private static readonly Type DateTimeOffsetType = typeof(DateTimeOffset);
    private static readonly Type TimeSpanType = typeof(TimeSpan);
    private static readonly Type IntType = typeof(int);
    private static readonly Type LongType = typeof(long);
    private static readonly Type FloatType = typeof(float);
    private static readonly Type DoubleType = typeof(double);
    private static readonly Type DecimalType = typeof(decimal);
    private static readonly Type BoolType = typeof(bool);
    private static readonly Type DateTimeType = typeof(DateTime);

    #region Public API

    /// <summary>
    /// Serializes an object to binary format
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static byte[] Serialize<T>(T value)
        => Serialize(value, AcBinarySerializerOptions.Default);

    /// <summary>
    /// Serializes an object to binary format with options
    /// </summary>
    public static byte[] Serialize<T>(T value, AcBinarySerializerOptions options)
    {
        // A null root writes only the Null tag, with no version/flags header, so the output is
        // exactly one byte.
        if (value == null)
            return new byte[] { BinaryTypeCode.Null };

        // Use runtime type to serialize actual object properties (not just base class)
        var runtimeType = value.GetType();
        
        // The context comes from the pool and must go back to it on every path, which is why the
        // copy-out runs inside try/finally.
        var context = SerializeCore(value, runtimeType, options);
        try
        {
            // Copies out the bytes written so far; the context's own buffer stays with the context
            // when it goes back to the pool.
            return context.ToArray();
        }
        finally
        {
            BinarySerializationContextPool.Return(context);
        }
    }

    /// <summary>
    /// Serializes an object directly to a provided buffer (OPTIMIZED edition)
    /// </summary>
    public static void Serialize<T>(T value, IBufferWriter<byte> writer, AcBinarySerializerOptions options)
    {
        // Same one-byte Null output as the array overload, written straight into the caller's
        // writer.
        if (value == null)
        {
            var span = writer.GetSpan(1);
            span[0] = BinaryTypeCode.Null;
            writer.Advance(1);
            return;
        }

        // Use runtime type to serialize actual object properties (not just base class)
        var runtimeType = value.GetType();
        
        var context = SerializeCore(value, runtimeType, options);
        try
        {
            // The writer receives a copy, so the context can be pooled again right after this
            // returns.
            context.WriteTo(writer);
        }
        finally
        {
            BinarySerializationContextPool.Return(context);
        }
    }

    /// <summary>
    /// Gets the serialized size without actually serializing
    /// </summary>
    public static int GetSerializedSize<T>(T value, AcBinarySerializerOptions options)
    {
        // Matches the one-byte Null output of Serialize for a null value.
        if (value == null) return 1;

        var runtimeType = value.GetType();
        
        // The size is found by doing a full serialization and then throwing the bytes away, so
        // this costs as much as Serialize.
        var context = SerializeCore(value, runtimeType, options);
        try
        {
            // The header has already been finalized and the body shifted by this point, so
            // Position is the exact final length.
            return context.Position;
        }
        finally
        {
            BinarySerializationContextPool.Return(context);
        }
    }

    /// <summary>
    /// Serializes an object to a pooled buffer with zero-copy semantics (no GC allocation).
    /// Caller MUST dispose the result to return the buffer to the pool.
    /// Ideal for HTTP response streaming with ArrayPoolBufferWriter.
    /// </summary>
    /// <param name="value">Value to serialize</param>
    /// <param name="options">Serialization options</param>
    /// <returns>Pooled serialization result - MUST be disposed after use</returns>
    public static BinarySerializationResult SerializeToPooledBuffer<T>(T value, AcBinarySerializerOptions options)
    {
        // Wrapped as non-pooled, so disposing the result never hands this small array to
        // ArrayPool.
        if (value == null)
            return BinarySerializationResult.FromImmutable(new byte[] { BinaryTypeCode.Null });

        var runtimeType = value.GetType();

        var context = SerializeCore(value, runtimeType, options);
        try
        {
            // The context swaps in a fresh rented buffer before returning it to the pool, so the
            // result keeps sole ownership of the detached one.
            return context.DetachResult();
        }
        finally
        {
            BinarySerializationContextPool.Return(context);
        }
    }

    /// <summary>
    /// Core serialization logic - shared by Serialize methods
    /// </summary>
    private static BinarySerializationContext SerializeCore(object value, Type runtimeType, AcBinarySerializerOptions options)
    {
        // Get pooled context
        var context = BinarySerializationContextPool.Get(options);

        // OPTIMIZED: Reserve header space upfront (version + flags)
        context.WriteHeaderPlaceholder();

        // Pre-scan for reference handling (uses runtimeType for accurate property discovery)
        if (options.UseReferenceHandling && !JsonUtilities.IsPrimitiveOrStringFast(runtimeType))
        {
            // Must run before WriteValue, because WriteObject only gives a ref ID to objects this
            // pass has flagged as reached more than once.
            ScanReferences(value, context, 0);
        }

        // Pre-register all property names for metadata (uses runtimeType for accurate property discovery)
        // This scans the actual object properties, not just the base class properties
        if (options.UseMetadata && !JsonUtilities.IsPrimitiveOrStringFast(runtimeType))
        {
            // Names must be registered before the header size is estimated and before the body
            // writes property indices; names added later would miss the reserved header space.
            RegisterMetadataForType(runtimeType, context);
        }

        // Estimate header payload size (properties + interns)
        // This allows us to reserve the space needed upfront
        int estimatedHeaderSize = context.EstimateHeaderPayloadSize();
        // The estimate counts chars, not UTF-8 bytes; FinalizeHeaderSections shifts the body if
        // the real size differs.
        context.ReserveHeaderSpace(estimatedHeaderSize);
        
        // Write value after the reserved header space
        WriteValue(value, runtimeType, context, 0);

        // Finalize header: writes metadata sections, version and flags
        context.FinalizeHeaderSections();
        
        // The caller owns the returned context and must pass it to
        // BinarySerializationContextPool.Return.
        return context;
    }

    #endregion

    #region Reference Scanning

    /// <summary>
    /// Scans object graph to find objects referenced multiple times.
    /// OPTIMIZED: Early exit for primitives, avoids redundant type checks.
    /// </summary>
    private static void ScanReferences(object? value, BinarySerializationContext context, int depth)
    {
        // Deeper objects are not scanned, so an object first reached past MaxDepth can never be
        // marked as multi-referenced.
        if (value == null || depth > context.MaxDepth) return;

        var type = value.GetType();
        // Strings and primitives never take part in reference tracking, so repeats of them are not
        // counted.
        if (JsonUtilities.IsPrimitiveOrStringFast(type)) return;

        // Skip if already processed
        if (!context.TrackForScanning(value)) return;

        // OPTIMIZED: Quick byte[] check before reflection-heavy enumerable check
        if (value is byte[]) return; // byte[] is not scanned for references

        // Only dictionary values are scanned; objects used as keys are never counted as shared.
        if (value is IDictionary dict)
        {
            foreach (DictionaryEntry entry in dict)
            {
                if (entry.Value != null)
                    ScanReferences(entry.Value, context, depth + 1);
            }
        }
        else if (value is IEnumerable enumerable && type != StringType)
        {
            // Each item counts as one occurrence, so an object that appears twice in one list is
            // marked multi-referenced.
            foreach (var item in enumerable)
            {
                if (item != null)
                    ScanReferences(item, context, depth + 1);
            }
        }
        else
        {
            // OPTIMIZED: Use cached metadata instead of GetProperties()
            var metadata = GetTypeMetadata(type);
            // The same property filter as in the write pass is applied here, so both passes walk
            // the same graph and the counts match what gets written.
            foreach (var prop in metadata.Properties)
            {
                // Apply custom property filter if set
                if (!context.ShouldSerializeProperty(value, prop))
                    continue;

                // Uses the boxed getter, so value-type properties get boxed here; the null check
                // above the recursion drops unset references.
                var propValue = prop.GetValue(value);
                if (propValue != null)
                    ScanReferences(propValue, context, depth + 1);
            }
        }
    }

    /// <summary>
    /// Registers all property names that will be serialized (for metadata pre-registration).
    /// OPTIMIZED: Uses cached metadata instead of GetProperties() on every call.
    /// </summary>
    private static void RegisterMetadataForType(Type type, BinarySerializationContext context, HashSet<Type>? visited = null)
    {
        // Works from declared types only; a property whose runtime type is a subclass contributes
        // just the declared type's names.
        if (JsonUtilities.IsPrimitiveOrStringFast(type)) return;
        
        // The visited set stops infinite recursion on self-referencing or mutually recursive
        // types.
        visited ??= new HashSet<Type>();
        if (!visited.Add(type)) return;

        // For dictionaries only the key and value types are followed; the dictionary's own
        // properties are not registered.
        if (JsonUtilities.IsDictionaryType(type, out var keyType, out var valueType))
        {
            if (keyType != null) RegisterMetadataForType(keyType, context, visited);
            if (valueType != null) RegisterMetadataForType(valueType, context, visited);
        }
        else if (typeof(IEnumerable).IsAssignableFrom(type) && type != StringType)
        {
            // Null for a non-generic collection, and then nothing below it is registered.
            var elementType = GetCollectionElementType(type);
            if (elementType != null)
            {
                RegisterMetadataForType(elementType, context, visited);
            }
        }
        else
        {
            // OPTIMIZED: Use cached metadata instead of GetProperties()
            var metadata = GetTypeMetadata(type);
            // The filter gets a null instance here, so any decision it makes from instance data
            // cannot be applied at this stage.
            foreach (var prop in metadata.Properties)
            {
                // Apply custom property filter if set
                if (!context.ShouldIncludePropertyInMetadata(prop))
                    continue;

                // OPTIMIZED: Pre-encode property name
                context.RegisterPropertyName(prop.Name);

                // Recursively register nested types
                if (TryResolveNestedMetadataType(prop.PropertyType, out var nestedType))
                {
                    // Reaches nested POCOs and the element or value types of collection
                    // properties, so their names are in the header before the body is written.
                    RegisterMetadataForType(nestedType, context, visited);
                }
            }
        }
    }

    /// <summary>
    /// Resolves underlying nested type that participates in metadata registration.
    /// Primitive, string and non-generic enumerable property types are skipped.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool TryResolveNestedMetadataType(Type propertyType, out Type nestedType)
    {
        // Nullable<T> is unwrapped first, so int? counts as primitive and Point? resolves to
        // Point.
        nestedType = Nullable.GetUnderlyingType(propertyType) ?? propertyType;

        if (JsonUtilities.IsPrimitiveOrStringFast(nestedType))
            return false;

        // Only the dictionary's value type is followed here; the key type is ignored on this path.
        if (JsonUtilities.IsDictionaryType(nestedType, out _, out var valueType) && valueType != null)
        {
            if (JsonUtilities.IsPrimitiveOrStringFast(valueType))
                return false;

            nestedType = valueType;
            return true;
        }

        if (typeof(IEnumerable).IsAssignableFrom(nestedType) && nestedType != StringType)
        {
            var elementType = GetCollectionElementType(nestedType);
            if (elementType == null || JsonUtilities.IsPrimitiveOrStringFast(elementType))
                return false;

            nestedType = elementType;
            return true;
        }

        // Anything else, including non-generic or user types, is passed back for recursive
        // registration.
        return true;
    }

    #endregion

    #region Value Writing

    /// <summary>
    /// Every value begins with one type-code byte, and readers dispatch on that byte.
    /// </summary>
    private static void WriteValue(object? value, Type type, BinarySerializationContext context, int depth)
    {
        // A null property value that reaches this point (from a collection, say) is written as the
        // Null tag and still uses a slot.
        if (value == null)
        {
            context.WriteByte(BinaryTypeCode.Null);
            return;
        }

        // Check for primitive types first (fast path)
        if (TryWritePrimitive(value, type, context)) return;

        // Checked after the primitive path, so primitives past the depth limit are still written;
        // deeper complex values turn into Null in silence.
        if (depth > context.MaxDepth)
        {
            context.WriteByte(BinaryTypeCode.Null);
            return;
        }

        // Reference handling
        if (context.UseReferenceHandling && context.TryGetExistingRef(value, out var refId))
        {
            // A back-reference is written as the Ref tag followed by a zigzag varint ID, and the
            // object body is not repeated.
            context.WriteByte(BinaryTypeCode.ObjectRef);
            context.WriteVarInt(refId);
            return;
        }

        // Complex types
        if (value is byte[] bytes)
        {
            // Checked before IEnumerable so that byte[] gets the compact Bytes encoding and not
            // one tagged element per byte.
            WriteByteArray(bytes, context);
            return;
        }

        // Checked before IEnumerable because every IDictionary is also enumerable.
        if (value is IDictionary dict)
        {
            WriteDictionary(dict, context, depth);
            return;
        }

        // The StringType check guards against string ever reaching this point, although
        // TryWritePrimitive already handles it.
        if (value is IEnumerable enumerable && type != StringType)
        {
            WriteArray(enumerable, type, context, depth);
            return;
        }

        // Whatever is left is written property by property using the cached accessors.
        WriteObject(value, type, context, depth);
    }

    /// <summary>
    /// OPTIMIZED: Inline primitive type writing with unsafe operations
    /// Uses TypeCode for faster switch (IL compiles to jump table)
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool TryWritePrimitive(object value, Type type, BinarySerializationContext context)
    {
        // OPTIMIZED: TypeCode switch compiles to jump table = faster than type comparison
        var typeCode = Type.GetTypeCode(type);
        
        // The dispatch is on the declared or runtime type passed in, not on value.GetType(); the
        // cast in each case needs the two to match exactly.
        switch (typeCode)
        {
            // Int32 and Int64 share the tiny-int/varint path, so the type that comes back on read
            // depends on the magnitude of the value.
            case TypeCode.Int32:
                WriteInt32((int)value, context);
                return true;
            // A long that fits in int range is written as Int32 or tiny-int, e.g. 5L becomes one
            // tiny-int byte.
            case TypeCode.Int64:
                WriteInt64((long)value, context);
                return true;
            case TypeCode.Boolean:
                context.WriteByte((bool)value ? BinaryTypeCode.True : BinaryTypeCode.False);
                return true;
            // Double and single are written as raw unaligned stores in machine byte order, which
            // the header flags declare as little-endian.
            case TypeCode.Double:
                WriteFloat64Unsafe((double)value, context);
                return true;
            // Strings go through WriteString, which picks empty, interned, FixStr or UTF-8 form.
            case TypeCode.String:
                WriteString((string)value, context);
                return true;
            case TypeCode.Single:
                WriteFloat32Unsafe((float)value, context);
                return true;
            case TypeCode.Decimal:
                WriteDecimalUnsafe((decimal)value, context);
                return true;
            case TypeCode.DateTime:
                WriteDateTimeUnsafe((DateTime)value, context);
                return true;
            // Byte and sbyte are always two bytes: a tag and the raw value, with no tiny-int form.
            case TypeCode.Byte:
                context.WriteByte(BinaryTypeCode.UInt8);
                context.WriteByte((byte)value);
                return true;
            case TypeCode.Int16:
                WriteInt16Unsafe((short)value, context);
                return true;
            case TypeCode.UInt16:
                WriteUInt16Unsafe((ushort)value, context);
                return true;
            case TypeCode.UInt32:
                WriteUInt32((uint)value, context);
                return true;
            case TypeCode.UInt64:
                WriteUInt64((ulong)value, context);
                return true;
            case TypeCode.SByte:
                // The sbyte is reinterpreted as its two's-complement byte, e.g. -1 is written as
                // 0xFF.
                context.WriteByte(BinaryTypeCode.Int8);
                context.WriteByte((byte)(sbyte)value);
                return true;
            case TypeCode.Char:
                WriteCharUnsafe((char)value, context);
                return true;
            // Guid, DateTimeOffset, TimeSpan and enums have TypeCode Object or an underlying
            // integral code, so they are handled below.
            default:
                // Fast path for Nullable<T> when concrete type is already unboxed in declared graph
                var underlying = Nullable.GetUnderlyingType(type);
                // Unwraps Nullable<T> and dispatches again on T; null values never reach this
                // point.
                if (underlying != null)
                {
                    return TryWritePrimitive(value, underlying, context);
                }

                // Special types (not covered by TypeCode)
                if (type == GuidType)
                {
                    WriteGuidUnsafe((Guid)value, context);
                    return true;
                }

                if (type == DateTimeOffsetType)
                {
                    WriteDateTimeOffsetUnsafe((DateTimeOffset)value, context);
                    return true;
                }

                if (type == TimeSpanType)
                {
                    WriteTimeSpanUnsafe((TimeSpan)value, context);
                    return true;
                }

                // Enums whose underlying type is integral take the TypeCode cases above, so only
                // enums not caught there arrive here.
                if (type.IsEnum)
                {
                    WriteEnum(value, context);
                    return true;
                }

                // False sends the value on to the reference, collection and object paths.
                return false;
        }
    }

    #region Primitive Writers (OPTIMIZED)

    /// <summary>
    /// A value in tiny range takes one byte; otherwise the Int32 tag is followed by a zigzag varint
    /// of 1–5 bytes.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void WriteInt32(int value, BinarySerializationContext context)
    {
        // Tiny int optimization: small values in one byte
        if (BinaryTypeCode.TryEncodeTinyInt(value, out var tinyCode))
        {
            // The tiny code stores both type and value, so no payload follows.
            context.WriteByte(tinyCode);
        }
        else
        {
            context.WriteByte(BinaryTypeCode.Int32);
            // With zigzag, small negatives stay short, e.g. -70 becomes 139, which takes two
            // varint bytes.
            context.WriteVarInt(value);
        }
    }

    /// <summary>
    /// Values outside int range use the Int64 tag and a zigzag varint of up to 10 bytes.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void WriteInt64(long value, BinarySerializationContext context)
    {
        if (value >= int.MinValue && value <= int.MaxValue)
        {
            WriteInt32((int)value, context);
        }
        else
        {
            context.WriteByte(BinaryTypeCode.Int64);
            context.WriteVarLong(value);
        }
    }

    /// <summary>
    /// OPTIMIZED: Unsafe write of double without BitConverter allocation
    /// OPTIMIZED: Combined type code + data write to reduce bounds checks
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void WriteFloat64Unsafe(double value, BinarySerializationContext context)
    {
        // Nine bytes: the tag plus 8 raw bytes of the IEEE-754 value.
        context.WriteTypeCodeAndRaw(BinaryTypeCode.Float64, value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void WriteFloat32Unsafe(float value, BinarySerializationContext context)
    {
        // Five bytes: the tag plus 4 raw bytes.
        context.WriteTypeCodeAndRaw(BinaryTypeCode.Float32, value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void WriteDecimalUnsafe(decimal value, BinarySerializationContext context)
    {
        // Seventeen bytes: the tag plus the four 32-bit parts from decimal.GetBits.
        context.WriteByte(BinaryTypeCode.Decimal);
        context.WriteDecimalBits(value);
    }

    /// <summary>
    /// OPTIMIZED: Unsafe write of DateTime with fast bit manipulation
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void WriteDateTimeUnsafe(DateTime value, BinarySerializationContext context)
    {
        // Ten bytes: the tag, 8 bytes of ticks and 1 byte of DateTimeKind; the offset of local
        // times is not stored.
        context.WriteByte(BinaryTypeCode.DateTime);
        context.WriteDateTimeBits(value);
    }

    /// <summary>
    /// OPTIMIZED: Unsafe write of Guid directly to buffer.
    /// OPTIMIZED: Uses direct span write without intermediate byte[] allocation.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void WriteGuidUnsafe(Guid value, BinarySerializationContext context)
    {
        // Seventeen bytes: the tag plus Guid.TryWriteBytes output (mixed-endian .NET layout).
        context.WriteByte(BinaryTypeCode.Guid);
        context.WriteGuidBits(value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void WriteDateTimeOffsetUnsafe(DateTimeOffset value, BinarySerializationContext context)
    {
        // Eleven bytes: the tag, UTC ticks and a 16-bit offset in whole minutes.
        context.WriteByte(BinaryTypeCode.DateTimeOffset);
        context.WriteDateTimeOffsetBits(value);
    }

    /// <summary>
    /// Only the ticks are stored, as 8 raw bytes after the tag.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void WriteTimeSpanUnsafe(TimeSpan value, BinarySerializationContext context)
    {
        // OPTIMIZED: Combined type code + data write
        context.WriteTypeCodeAndRaw(BinaryTypeCode.TimeSpan, value.Ticks);
    }

    /// <summary>
    /// OPTIMIZED: Combined type code + data write (Int16)
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void WriteInt16Unsafe(short value, BinarySerializationContext context)
    {
        // Three bytes: the tag plus a raw short, with no varint or tiny-int form.
        context.WriteTypeCodeAndRaw(BinaryTypeCode.Int16, value);
    }

    /// <summary>
    /// OPTIMIZED: Combined type code + data write (UInt16)
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void WriteUInt16Unsafe(ushort value, BinarySerializationContext context)
    {
        // Three bytes: the tag plus a raw ushort.
        context.WriteTypeCodeAndRaw(BinaryTypeCode.UInt16, value);
    }

    /// <summary>
    /// Unsigned values use a plain varint with no zigzag, so uint.MaxValue takes five bytes.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void WriteUInt32(uint value, BinarySerializationContext context)
    {
        context.WriteByte(BinaryTypeCode.UInt32);
        context.WriteVarUInt(value);
    }

    /// <summary>
    /// Unsigned longs use a plain varint of up to 10 bytes.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void WriteUInt64(ulong value, BinarySerializationContext context)
    {
        context.WriteByte(BinaryTypeCode.UInt64);
        context.WriteVarULong(value);
    }

    /// <summary>
    /// OPTIMIZED: Combined type code + data write (Char)
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void WriteCharUnsafe(char value, BinarySerializationContext context)
    {
        // Three bytes: the tag plus the raw UTF-16 code unit.
        context.WriteTypeCodeAndRaw(BinaryTypeCode.Char, value);
    }

    /// <summary>
    /// Enum writing - uses tinyint optimization for small values
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void WriteEnum(object value, BinarySerializationContext context)
    {
        // Boxed enums already unbox to underlying primitive via Convert; avoid Enum.ToObject allocation.
        var intVal = System.Convert.ToInt32(value);

        // Tiny int optimization for small enum values
        if (BinaryTypeCode.TryEncodeTinyInt(intVal, out var tinyCode))
        {
            // Write EnumType marker followed by tinyint
            context.WriteByte(BinaryTypeCode.Enum);
            // An enum costs two bytes when small: EnumType plus a tiny-int code.
            context.WriteByte(tinyCode);
        }
        else
        {
            // Large enum values: EnumType + Int32 type + varint value
            context.WriteByte(BinaryTypeCode.Enum);
            context.WriteByte(BinaryTypeCode.Int32);
            // Large enums take EnumType, the Int32 tag and a zigzag varint; this layout must match
            // WritePropertyValue's Enum case.
            context.WriteVarInt(intVal);
        }
    }

    #endregion

    #endregion

    #region String and Byte Array Writing

    /// <summary>
    /// OPTIMIZED string writing with multiple fast paths:
    /// 1. Empty string: single byte tag
    /// 2. Interned string: tag + varuint index (registers the string if new)
    /// 3. Short ASCII string: single byte tag + data (FixStr)
    /// 4. Regular string: tag + varuint length + UTF8 bytes
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void WriteString(string value, BinarySerializationContext context)
    {
        // Checked first, so empty strings are never interned and never take an intern slot.
        if (value.Length == 0)
        {
            context.WriteByte(BinaryTypeCode.StringEmpty);
            return;
        }

        // Check if string interning is enabled and string meets minimum length
        if (context.UseStringInterning && value.Length >= context.MinStringInternLength)
        {
            // Interning replaces every form below, so with it on, even a short ASCII string costs
            // a tag plus an index, and its text goes once into the header.
            var index = context.RegisterInternedString(value);
            context.WriteByte(BinaryTypeCode.StringInterned);
            context.WriteVarUInt((uint)index);
            return;
        }

        // PERF LAZARUS: SIMD-based ASCII check and FixStr encoding
        if (Ascii.IsValid(value) && BinaryTypeCode.CanEncodeAsFixStr(value.Length))
        {
            // Short ASCII only: the length is packed into the tag byte, so no separate length
            // prefix is written.
            context.WriteFixStr(value);
            return;
        }

        // Regular string
        context.WriteByte(BinaryTypeCode.String);
        // WriteStringUtf8 writes its own length prefix (char count for ASCII, UTF-8 byte count
        // otherwise).
        context.WriteStringUtf8(value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void WriteByteArray(byte[] value, BinarySerializationContext context)
    {
        // Empty arrays are written as the tag plus a zero length, with no payload.
        context.WriteByte(BinaryTypeCode.ByteArray);
        context.WriteVarUInt((uint)value.Length);
        context.WriteBytes(value);
    }

    #endregion

    #region Object Writing

    /// <summary>
    /// The layout is: Object tag, then a ref ID or -1 if reference handling is on, then the
    /// property count, then name and value pairs.
    /// </summary>
    private static void WriteObject(object value, Type type, BinarySerializationContext context, int depth)
    {
        // With reference handling off no ref field is written at all, so a reader must use the
        // header flag to know whether one is present.
        context.WriteByte(BinaryTypeCode.Object);

        // Write reference ID only if this is a multi-reference object
        if (context.UseReferenceHandling && context.ShouldWriteRef(value, out int refId))
        {
            // The ID is marked as written only after it has been emitted, so a cycle back to this
            // object from within its own properties becomes a Ref.
            context.WriteVarInt(refId);
            context.MarkAsWritten(value, refId);
        }
        else if (context.UseReferenceHandling)
        {
            // No reference ID needed (single-reference or already written inline); emit -1 sentinel
            // so ReadObject knows to wrap this object correctly.
            context.WriteVarInt(-1);
        }

        // Metadata comes from the runtime type for the root and from the declared property type
        // for nested values (WritePropertyValue passes PropertyType).
        var metadata = GetTypeMetadata(type);
        var nextDepth = depth + 1;
        
        // OPTIMIZED: Single-pass property serialization with inline count tracking
        var properties = metadata.Properties;
        // The count written is only the properties that pass the filter and default check, which
        // is why it is patched afterwards.
        var propCount = properties.Length;

        // Property count placeholder - patched once the written count is known
        int countPosition = context.Position;
        // A zero placeholder takes one byte; PatchVarUInt shifts the body later if the real count
        // needs more.
        context.WriteVarUInt(0); // Placeholder, will be patched at end

        int writtenPropCount = 0;
        // Declaration order from GetProperties decides the wire order of properties.
        for (int p = 0; p < propCount; p++)
        {
            var prop = properties[p];
            // Apply custom property filter if set
            if (context.PropertyFilter is not null && !context.ShouldSerializeProperty(value, prop))
                continue;

            // Skip default/null values
            if (IsPropertyDefaultOrNull(value, prop))
                continue;

            // Write property name (index if metadata, or pre-encoded bytes for schema-less)
            if (context.UseMetadata)
            {
                // The index is looked up in this context's own name table. Names of runtime types
                // not reached during pre-registration are registered here on first use.
                context.RegisterPropertyName(prop.Name);
                var propIdx = context.GetPropertyNameIndex(prop.Name);
                context.WriteVarUInt((uint)propIdx);
            }
            else
            {
                // OPTIMIZED: Write pre-cached UTF8 bytes directly (no Encoding call)
                context.WritePreencodedPropertyName(prop.NameUtf8);
            }

            // OPTIMIZED: Typed property value write
            WritePropertyValue(value, prop, context, nextDepth);
            // Counted only after the value has been written, so the patched count always equals
            // the number of pairs written.
            writtenPropCount++;
        }

        // OPTIMIZED: Patch property count directly without temp memory copies
        context.PatchVarUInt(countPosition, (uint)writtenPropCount);
    }
    
    /// <summary>
    /// OPTIMIZED: Fast null/default check using type-aware comparisons.
    /// Avoids boxing for common primitive types.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool IsPropertyDefaultOrNull(object obj, BinaryPropertyAccessor prop)
    {
        // Fast path: primitive types with direct typed getters (no boxing)
        switch (prop.AccessorType)
        {
            // The typed getters avoid boxing; a property of 0, false or Guid.Empty is treated as
            // unset and left out.
            case PropertyAccessorType.Int32:
                return prop.GetInt32(obj) == 0;
            case PropertyAccessorType.Int64:
                return prop.GetInt64(obj) == 0L;
            case PropertyAccessorType.Boolean:
                return !prop.GetBoolean(obj);
            case PropertyAccessorType.Double:
                // 0.0 == -0.0 holds, so negative zero is also left out; NaN is not equal to 0 and
                // is always written.
                return prop.GetDouble(obj) == 0.0;
            case PropertyAccessorType.Single:
                return prop.GetSingle(obj) == 0f;
            case PropertyAccessorType.Decimal:
                return prop.GetDecimal(obj) == 0m;
            case PropertyAccessorType.Byte:
                return prop.GetByte(obj) == 0;
            case PropertyAccessorType.Int16:
                return prop.GetInt16(obj) == 0;
            case PropertyAccessorType.UInt16:
                return prop.GetUInt16(obj) == 0;
            case PropertyAccessorType.UInt32:
                return prop.GetUInt32(obj) == 0u;
            case PropertyAccessorType.UInt64:
                return prop.GetUInt64(obj) == 0UL;
            case PropertyAccessorType.Guid:
                return prop.GetGuid(obj) == Guid.Empty;
            case PropertyAccessorType.Enum:
                // An enum is left out when its int value is 0, whether or not 0 is one of its
                // defined members.
                return prop.GetEnumAsInt32(obj) == 0;
            case PropertyAccessorType.DateTime:
                // DateTime is always written, even as default(DateTime).
                return false; // Don't skip zero DateTime - deserializer defaults would create mismatch

            // Nullable<T> properties arrive here (their accessor type is Object) and are left out
            // only when null, so 0 in an int? is still written.
            default:
                // Reference type path
                var value = prop.GetValue(obj);
                if (value == null) return true;
                // Empty strings are left out the same way null ones are.
                if (prop.TypeCode == TypeCode.String) return string.IsNullOrEmpty((string)value);
                return false;
        }
    }

    /// <summary>
    /// OPTIMIZED: Property-specific write that avoids type re-check
    /// Uses already-known PropertyAccessorType for direct dispatch
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void WritePropertyValue(object obj, BinaryPropertyAccessor prop, BinarySerializationContext context, int depth)
    {
        // The Enum branch must stay byte-identical to WriteEnum so that readers handle property
        // and standalone enums the same way.
        switch (prop.AccessorType)
        {
            case PropertyAccessorType.Int32:
                WriteInt32(prop.GetInt32(obj), context);
                break;
            case PropertyAccessorType.Int64:
                WriteInt64(prop.GetInt64(obj), context);
                break;
            case PropertyAccessorType.Boolean:
                context.WriteByte(prop.GetBoolean(obj) ? BinaryTypeCode.True : BinaryTypeCode.False);
                break;
            case PropertyAccessorType.Double:
                WriteFloat64Unsafe(prop.GetDouble(obj), context);
                break;
            case PropertyAccessorType.Single:
                WriteFloat32Unsafe(prop.GetSingle(obj), context);
                break;
            case PropertyAccessorType.Decimal:
                WriteDecimalUnsafe(prop.GetDecimal(obj), context);
                break;
            case PropertyAccessorType.DateTime:
                WriteDateTimeUnsafe(prop.GetDateTime(obj), context);
                break;
            case PropertyAccessorType.Byte:
                context.WriteByte(BinaryTypeCode.UInt8);
                context.WriteByte(prop.GetByte(obj));
                break;
            case PropertyAccessorType.Int16:
                WriteInt16Unsafe(prop.GetInt16(obj), context);
                break;
            case PropertyAccessorType.UInt16:
                WriteUInt16Unsafe(prop.GetUInt16(obj), context);
                break;
            case PropertyAccessorType.UInt32:
                WriteUInt32(prop.GetUInt32(obj), context);
                break;
            case PropertyAccessorType.UInt64:
                WriteUInt64(prop.GetUInt64(obj), context);
                break;
            case PropertyAccessorType.Guid:
                WriteGuidUnsafe(prop.GetGuid(obj), context);
                break;
            case PropertyAccessorType.Enum:
                {
                    // OPTIMIZED: Use cached int value from typed getter
                    var intVal = prop.GetEnumAsInt32(obj);
                    if (BinaryTypeCode.TryEncodeTinyInt(intVal, out var tinyCode))
                    {
                        context.WriteByte(BinaryTypeCode.Enum);
                        context.WriteByte(tinyCode);
                    }
                    else
                    {
                        context.WriteByte(BinaryTypeCode.Enum);
                        context.WriteByte(BinaryTypeCode.Int32);
                        context.WriteVarInt(intVal);
                    }
                    break;
                }
            // Nullable and reference properties are dispatched on the unwrapped declared type, so
            // a subclass value is written using the base type's properties.
            default:
                // Object path - use boxed getter and WriteValue for complex types
                var objVal = prop.GetValue(obj);
                // The declared type is passed on (the runtime type for object-typed properties), so
                // for non-primitives a derived object's extra properties are dropped; collections
                // still resolve items by their runtime type.
                var valType = objVal != null && prop.PropertyType == typeof(object) ? objVal.GetType() : prop.PropertyType;
                WriteValue(objVal, valType, context, depth);
                break;
        }
    }

    #endregion

    #region Array Writing

    /// <summary>
    /// The layout is the Array tag, a varuint count, then each element as a full tagged value.
    /// </summary>
    private static void WriteArray(IEnumerable enumerable, Type type, BinarySerializationContext context, int depth)
    {
        context.WriteByte(BinaryTypeCode.Array);

        var nextDepth = depth + 1;
        
        // For generic types with one type argument, the element type is taken from that argument,
        // not from IEnumerable<T>.
        var elementType = GetCollectionElementType(type);

        // Fast path for primitive array types (with optimization)
        if (elementType != null && type.IsArray)
        {
            // Only real T[] arrays take the bulk path; List<int> and the like go through per-item
            // WriteValue.
            if (TryWritePrimitiveArray(enumerable, elementType, context))
                return;
        }

        // OPTIMIZED: Most collections are IList - avoid enumeration overhead
        if (enumerable is IList list)
        {
            // Known count - no placeholder needed!
            var count = list.Count;
            // The count is taken before the loop, so a list changed during writing leaves count
            // and items out of step.
            context.WriteVarUInt((uint)count);

            for (int idx = 0; idx < count; idx++)
            {
                var item = list[idx];
                // Items are dispatched on their own runtime type, so a List<object> keeps each
                // element's concrete encoding.
                var itemType = item?.GetType() ?? typeof(object);
                WriteValue(item, itemType, context, nextDepth);
            }
        }
        else
        {
            // Unknown count - need to materialize
            var items = new List<object?>();
            // Non-list enumerables are materialized first because the count must come before the
            // items; a lazy sequence is enumerated once.
            foreach (var item in enumerable)
            {
                items.Add(item);
            }

            context.WriteVarUInt((uint)items.Count);

            foreach (var item in items)
            {
                var itemType = item?.GetType() ?? typeof(object);
                WriteValue(item, itemType, context, nextDepth);
            }
        }
    }

    /// <summary>
    /// Each element still carries its own tag, so these paths produce the same bytes as the
    /// per-item path.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool TryWritePrimitiveArray(IEnumerable enumerable, Type elementType, BinarySerializationContext context)
    {
        if (elementType == IntType && enumerable is int[] intArr)
        {
            context.WriteVarUInt((uint)intArr.Length);
            context.WriteInt32ArrayOptimized(intArr);
            return true;
        }

        if (elementType == DoubleType && enumerable is double[] doubleArr)
        {
            context.WriteVarUInt((uint)doubleArr.Length);
            context.WriteDoubleArrayBulk(doubleArr);
            return true;
        }

        if (elementType == LongType && enumerable is long[] longArr)
        {
            context.WriteVarUInt((uint)longArr.Length);
            context.WriteLongArrayOptimized(longArr);
            return true;
        }

        if (elementType == FloatType && enumerable is float[] floatArr)
        {
            context.WriteVarUInt((uint)floatArr.Length);
            context.WriteFloatArrayBulk(floatArr);
            return true;
        }

        if (elementType == BoolType && enumerable is bool[] boolArr)
        {
            // Bools take one byte each (True or False tag), with no bit packing.
            context.WriteVarUInt((uint)boolArr.Length);
            for (int i = 0; i < boolArr.Length; i++)
            {
                context.WriteByte(boolArr[i] ? BinaryTypeCode.True : BinaryTypeCode.False);
            }
            return true;
        }

        if (elementType == GuidType && enumerable is Guid[] guidArr)
        {
            context.WriteVarUInt((uint)guidArr.Length);
            context.WriteGuidArrayBulk(guidArr);
            return true;
        }

        if (elementType == DecimalType && enumerable is decimal[] decArr)
        {
            context.WriteVarUInt((uint)decArr.Length);
            for (int i = 0; i < decArr.Length; i++)
            {
                WriteDecimalUnsafe(decArr[i], context);
            }
            return true;
        }

        if (elementType == DateTimeType && enumerable is DateTime[] dtArr)
        {
            context.WriteVarUInt((uint)dtArr.Length);
            for (int i = 0; i < dtArr.Length; i++)
            {
                WriteDateTimeUnsafe(dtArr[i], context);
            }
            return true;
        }

        if (elementType == StringType && enumerable is string[] strArr)
        {
            context.WriteVarUInt((uint)strArr.Length);
            for (int i = 0; i < strArr.Length; i++)
            {
                var v = strArr[i];
                // Null strings inside an array keep their slot as a Null tag.
                if (v is null)
                    context.WriteByte(BinaryTypeCode.Null);
                else
                    WriteString(v, context);
            }
            return true;
        }

        return false;
    }

    #endregion

    #region Dictionary Writing

    /// <summary>
    /// The layout is the Dictionary tag, a count, then key and value pairs; each key and value is a
    /// full tagged value typed by its runtime type.
    /// </summary>
    private static void WriteDictionary(IDictionary dictionary, BinarySerializationContext context, int depth)
    {
        context.WriteByte(BinaryTypeCode.Dictionary);
        context.WriteVarUInt((uint)dictionary.Count);

        var nextDepth = depth + 1;
        
        // OPTIMIZED: Write pairs directly without intermediate list
        foreach (DictionaryEntry entry in dictionary)
        {
            // A null key (only possible in some non-generic IDictionary types) is written as Null.
            var keyType = entry.Key?.GetType() ?? typeof(object);
            WriteValue(entry.Key, keyType, context, nextDepth);
            
            var valueType = entry.Value?.GetType() ?? typeof(object);
            WriteValue(entry.Value, valueType, context, nextDepth);
        }
    }

    /// <summary>
    /// Returns null when no element type can be found; callers must handle that.
    /// </summary>
    internal static Type? GetCollectionElementType(Type type)
    {
        if (type.IsArray)
        {
            return type.GetElementType();
        }

        if (type.IsGenericType)
        {
            // For a type with one generic argument, that argument is taken as the element type; a
            // custom single-argument type that enumerates something else would be resolved
            // wrongly.
            var args = type.GetGenericArguments();
            if (args.Length == 1)
            {
                return args[0];
            }
        }

        // Check for IEnumerable<T> interface
        foreach (var iface in type.GetInterfaces())
        {
            if (iface.IsGenericType && iface.GetGenericTypeDefinition() == typeof(IEnumerable<>))
            {
                return iface.GetGenericArguments()[0];
            }
        }

        return null;
    }

    #endregion

    #region Type Metadata

    /// <summary>
    /// Gets or builds cached type metadata (properties with fast accessors)
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static BinaryTypeMetadata GetTypeMetadata(Type type)
        => TypeMetadataCache.GetOrAdd(type, static t => new BinaryTypeMetadata(t));

    /// <summary>
    /// Holds the readable, non-indexed, non-ignored public instance properties in reflection order;
    /// the cache never evicts entries.
    /// </summary>
    internal sealed class BinaryTypeMetadata
    {
        public BinaryPropertyAccessor[] Properties { get; }

        public BinaryTypeMetadata(Type type)
        {
            // Static, write-only and indexer properties are left out, and so is anything marked
            // with a JSON-ignore attribute.
            Properties = type.GetProperties(System.Reflection.BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && !JsonUtilities.HasJsonIgnoreAttribute(p))
                .Select(p => new BinaryPropertyAccessor(p))
                .ToArray();
        }
    }

    /// <summary>
    /// High-performance property value accessor using compiled expression trees
    /// Eliminates reflection overhead for property get operations
    /// </summary>
    internal sealed class BinaryPropertyAccessor
    {
        public readonly string Name;
        /// <summary>
        /// Written as-is for schema-less output, so the name bytes are encoded only once per
        /// property per process.
        /// </summary>
        public readonly byte[] NameUtf8;       // PERF LAZARUS: Pre-encoded UTF8 bytes for zero-encoding writes
        public readonly Type PropertyType;
        public readonly TypeCode TypeCode;
        public readonly Type DeclaringType;
        private readonly Func<object, object?> _objectGetter;
        private readonly Delegate _typedGetter; // Typed delegate for direct access
        private readonly PropertyAccessorType _accessorType;

        /// <summary>
        /// Compiled expression getters are built here, once per property per process.
        /// </summary>
        public BinaryPropertyAccessor(PropertyInfo prop)
        {
            Name = prop.Name;
            NameUtf8 = Encoding.UTF8.GetBytes(prop.Name); // PERF LAZARUS: Pre-encode once
            DeclaringType = prop.DeclaringType!;
            // PropertyType is stored unwrapped, so int? reports as int while AccessorType stays
            // Object.
            PropertyType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
            TypeCode = Type.GetTypeCode(PropertyType);

            // Create typed getter based on property type
            (_typedGetter, _accessorType) = CreateTypedGetter(DeclaringType, prop);
            // Always built, even for properties with typed getters, because scanning, filters and
            // the default path need a boxed value.
            _objectGetter = CreateObjectGetter(DeclaringType, prop);
        }

        /// <summary>
        /// Returns the runtime accessor type for fast serializer dispatch.
        /// </summary>
        public PropertyAccessorType AccessorType => _accessorType;

        /// <summary>
        /// Direct object getter - for scanning and nested object paths
        /// </summary>
        public Func<object, object?> ObjectGetter => _objectGetter;

        /// <summary>
        /// Fast value getter - inlined for hot path
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public object? GetValue(object obj) => _objectGetter(obj);

        /// <summary>
        /// OPTIMIZED: Direct typed getters avoid boxing for value types
        /// These are used when serializer knows the exact property type at compile time
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetInt32(object obj) => ((Func<object, int>)_typedGetter)(obj);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public long GetInt64(object obj) => ((Func<object, long>)_typedGetter)(obj);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool GetBoolean(object obj) => ((Func<object, bool>)_typedGetter)(obj);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public double GetDouble(object obj) => ((Func<object, double>)_typedGetter)(obj);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float GetSingle(object obj) => ((Func<object, float>)_typedGetter)(obj);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public decimal GetDecimal(object obj) => ((Func<object, decimal>)_typedGetter)(obj);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public DateTime GetDateTime(object obj) => ((Func<object, DateTime>)_typedGetter)(obj);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte GetByte(object obj) => ((Func<object, byte>)_typedGetter)(obj);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public short GetInt16(object obj) => ((Func<object, short>)_typedGetter)(obj);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ushort GetUInt16(object obj) => ((Func<object, ushort>)_typedGetter)(obj);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public uint GetUInt32(object obj) => ((Func<object, uint>)_typedGetter)(obj);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ulong GetUInt64(object obj) => ((Func<object, ulong>)_typedGetter)(obj);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Guid GetGuid(object obj) => ((Func<object, Guid>)_typedGetter)(obj);

        /// <summary>
        /// Works only because CreateEnumGetter compiles a Func&lt;object, int&gt; for every enum
        /// property.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetEnumAsInt32(object obj) => ((Func<object, int>)_typedGetter)(obj);

        /// <summary>
        /// The getter's delegate type must match the accessor type exactly, or the casts in the
        /// typed Get methods throw.
        /// </summary>
        private static (Delegate getter, PropertyAccessorType accessorType) CreateTypedGetter(Type declaringType, PropertyInfo prop)
        {
            var propType = prop.PropertyType;
            var underlyingType = Nullable.GetUnderlyingType(propType);
            var isNullable = underlyingType != null;
            
            // Null getter with accessor type Object (the default); the typed Get methods must
            // never be called for these.
            if (isNullable)
            {
                // For nullable types, use object getter path - no typed fast-path.
                return (null!, default);
            }

            // Checked before TypeCode because an enum's TypeCode is that of its underlying
            // integral type.
            if (propType.IsEnum)
            {
                // Enum types - compiled getter returning the value as int
                return (CreateEnumGetter(declaringType, prop), PropertyAccessorType.Enum);
            }

            // Guid has TypeCode Object, so it needs its own check.
            if (propType == GuidType)
            {
                return (CreateTypedGetterDelegate<Guid>(declaringType, prop), PropertyAccessorType.Guid);
            }

            var typeCode = Type.GetTypeCode(propType);
            // String, char, sbyte and other types fall to Object and are written through the boxed
            // path.
            return typeCode switch
            {
                TypeCode.Int32 => (CreateTypedGetterDelegate<int>(declaringType, prop), PropertyAccessorType.Int32),
                TypeCode.Int64 => (CreateTypedGetterDelegate<long>(declaringType, prop), PropertyAccessorType.Int64),
                TypeCode.Boolean => (CreateTypedGetterDelegate<bool>(declaringType, prop), PropertyAccessorType.Boolean),
                TypeCode.Double => (CreateTypedGetterDelegate<double>(declaringType, prop), PropertyAccessorType.Double),
                TypeCode.Single => (CreateTypedGetterDelegate<float>(declaringType, prop), PropertyAccessorType.Single),
                TypeCode.Decimal => (CreateTypedGetterDelegate<decimal>(declaringType, prop), PropertyAccessorType.Decimal),
                TypeCode.DateTime => (CreateTypedGetterDelegate<DateTime>(declaringType, prop), PropertyAccessorType.DateTime),
                TypeCode.Byte => (CreateTypedGetterDelegate<byte>(declaringType, prop), PropertyAccessorType.Byte),
                TypeCode.Int16 => (CreateTypedGetterDelegate<short>(declaringType, prop), PropertyAccessorType.Int16),
                TypeCode.UInt16 => (CreateTypedGetterDelegate<ushort>(declaringType, prop), PropertyAccessorType.UInt16),
                TypeCode.UInt32 => (CreateTypedGetterDelegate<uint>(declaringType, prop), PropertyAccessorType.UInt32),
                TypeCode.UInt64 => (CreateTypedGetterDelegate<ulong>(declaringType, prop), PropertyAccessorType.UInt64),
                _ => (null!, PropertyAccessorType.Object)
            };
        }

        private static Delegate CreateEnumGetter(Type declaringType, PropertyInfo prop)
        {
            // Compiled expression enum getter
            var objParam = Expression.Parameter(typeof(object), "obj");
            // Casts the object parameter to the declaring type; an instance of any other type
            // throws InvalidCastException.
            var convertedObj = Expression.Convert(objParam, declaringType);
            var property = Expression.Property(convertedObj, prop);
            
            // Convert to int
            var convertedToInt = Expression.Convert(property, typeof(int));
            
            var lambda = Expression.Lambda<Func<object, int>>(convertedToInt, objParam);
            return lambda.Compile();
        }

        private static Func<object, TProperty> CreateTypedGetterDelegate<TProperty>(Type declaringType, PropertyInfo prop)
        {
            var objParam = Expression.Parameter(typeof(object), "obj");
            var convertedObj = Expression.Convert(objParam, declaringType);
            var property = Expression.Property(convertedObj, prop);
            var convertedProperty = Expression.Convert(property, typeof(TProperty));
            var lambda = Expression.Lambda<Func<object, TProperty>>(convertedProperty, objParam);
            return lambda.Compile();
        }

        private static Func<object, object?> CreateObjectGetter(Type declaringType, PropertyInfo prop)
        {
            var objParam = Expression.Parameter(typeof(object), "obj");
            var convertedObj = Expression.Convert(objParam, declaringType);
            var property = Expression.Property(convertedObj, prop);
            var convertedProperty = Expression.Convert(property, typeof(object));
            var lambda = Expression.Lambda<Func<object, object?>>(convertedProperty, objParam);
            return lambda.Compile();
        }
    }

    /// <summary>
    /// The values are used only in memory for dispatch and are never written to the wire.
    /// </summary>
    internal enum PropertyAccessorType : byte
    {
        Object = 0,
        Int32,
        Int64,
        Boolean,
        Double,
        Single,
        Decimal,
        DateTime,
        Byte,
        Int16,
        UInt16,
        UInt32,
        UInt64,
        Guid,
        Enum
    }

    #endregion
}
