/*
 * Turns a versioned binary payload back into objects, either by building new instances or by
 * writing into existing ones. Each entry point treats an empty or lone-null payload as no value,
 * creates a BinaryDeserializationContext over the bytes and reads the header first: format
 * version, feature flags, the property-name table and the interned-string table. It then
 * dispatches on one-byte type codes through a 256-entry reader table. The context is a ref struct
 * passed by reference through every reader, so all readers advance one shared position and share
 * the interned-string list and reference-id map. Per-type property metadata and numeric conversion
 * info are cached in static concurrent dictionaries. The skip routines mirror the readers byte for
 * byte, so unknown properties can be stepped over without losing position.
 */
using System.Buffers.Binary;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Frozen;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using TaldeLix.Core.Helpers;

namespace TaldeLix.Core.Serializers.Binaries;

/// <summary>
/// Deserializes AcBinary payloads into .NET objects, and populates or merges existing instances.
/// </summary>
public static class AcBinaryDeserializer
{
    /// <summary>
    /// One-byte type codes that prefix every value, and the writer must use the same numbering.
    /// ReadValue rejects a code that has no reader registered in the static constructor unless it
    /// falls in the tiny-int or fix-string ranges.
    /// </summary>
    private const byte CodeNull = 0;
    private const byte CodeTrue = 1;
    private const byte CodeFalse = 2;
    private const byte CodeInt8 = 3;
    private const byte CodeUInt8 = 4;
    private const byte CodeInt16 = 5;
    private const byte CodeUInt16 = 6;
    private const byte CodeInt32 = 7;
    private const byte CodeUInt32 = 8;
    private const byte CodeInt64 = 9;
    private const byte CodeUInt64 = 10;
    private const byte CodeFloat32 = 11;
    private const byte CodeFloat64 = 12;
    private const byte CodeDecimal = 13;
    private const byte CodeChar = 14;
    private const byte CodeString = 16;
    private const byte CodeStringInternRef = 17;
    private const byte CodeStringEmpty = 18;
    private const byte CodeStringInternNew = 19;
    private const byte CodeDateTime = 20;
    private const byte CodeDateTimeOffset = 21;
    private const byte CodeTimeSpan = 22;
    private const byte CodeGuid = 23;
    private const byte CodeEnum = 24;
    private const byte CodeObject = 25;
    private const byte CodeObjectRef = 27;
    private const byte CodeArray = 28;
    private const byte CodeDictionary = 29;
    private const byte CodeByteArray = 30;
    /// <summary>
    /// Inclusive range of codes that carry a short string's length in the code itself, so no length
    /// prefix follows. BinaryTypeCode.DecodeFixStrLength turns each code into that length.
    /// </summary>
    private const byte FixStrFirstCode = 34;
    private const byte FixStrLastCode = 65;

    /// <summary>
    /// The first payload byte must equal this value, or ReadHeader throws.
    /// </summary>
    private const byte FormatVersion = 1;
    /// <summary>
    /// The second header byte is one of these two whole-byte markers, or a byte that masks to
    /// HeaderFlagsMarker under HeaderFlagsMarkerMask and carries feature bits in its low nibble.
    /// </summary>
    private const byte HeaderMetadataAndReferences = 32;
    private const byte HeaderReferencesOnly = 33;
    private const byte HeaderFlagsMarker = 48;
    private const byte HeaderFlagsMarkerMask = 240;
    private const byte HeaderFlagsMask = 15;
    /// <summary>
    /// These are the bits of a flag marker's low nibble. For example, marker 55 masks to 48 under
    /// HeaderFlagsMarkerMask and to 7 under HeaderFlagsMask, so metadata, references and interned
    /// strings are all present.
    /// </summary>
    private const byte HeaderFlagMetadata = 1;
    private const byte HeaderFlagReferences = 2;
    private const byte HeaderFlagInternedStrings = 4;

    /// <summary>
    /// Built once per type and shared by every thread and call. The shown code never removes
    /// entries.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, BinaryDeserializeTypeMetadata> TypeMetadataCache = new();
    /// <summary>
    /// Keyed by the requested type, including Nullable&lt;T&gt; types. Each entry holds the
    /// unwrapped type, its TypeCode and whether it is an enum.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, TypeConversionInfo> TypeConversionCache = new();
    /// <summary>
    /// Indexed directly by the type code byte, so all 256 possible codes have a slot. Slots that
    /// were never registered stay null.
    /// </summary>
    private static readonly TypeReader?[] TypeReaders = new TypeReader?[256];
    /// <summary>
    /// Writes no byte-order mark and has throwOnInvalidBytes set, so malformed UTF-8 throws instead
    /// of being replaced by substitution characters. The public entry points wrap that exception.
    /// </summary>
    private static readonly Encoding Utf8NoBom = new UTF8Encoding(false, true);

    /// <summary>
    /// Fills TypeReaders once before first use, and each lambda receives the context by ref so its
    /// reads advance the caller's position. Only CodeInt32 goes through ConvertToTargetType here;
    /// other numeric codes box their own width, so CodeUInt32 yields a uint. A value-type property
    /// setter accepts such a value only when the property has exactly that type or its nullable
    /// form.
    /// </summary>
    static AcBinaryDeserializer()
    {
        RegisterReader(CodeNull, (ref BinaryDeserializationContext ctx, Type type, int depth) => null);
        RegisterReader(CodeTrue, (ref BinaryDeserializationContext ctx, Type type, int depth) => true);
        RegisterReader(CodeFalse, (ref BinaryDeserializationContext ctx, Type type, int depth) => false);
        RegisterReader(CodeInt8, (ref BinaryDeserializationContext ctx, Type type, int depth) => (sbyte)ctx.ReadByte());
        RegisterReader(CodeUInt8, (ref BinaryDeserializationContext ctx, Type type, int depth) => ctx.ReadByte());
        RegisterReader(CodeInt16, (ref BinaryDeserializationContext ctx, Type type, int depth) => ctx.ReadInt16Unsafe());
        RegisterReader(CodeUInt16, (ref BinaryDeserializationContext ctx, Type type, int depth) => ctx.ReadUInt16Unsafe());
        RegisterReader(CodeInt32, (ref BinaryDeserializationContext ctx, Type type, int depth) => ReadInt32Value(ref ctx, type));
        RegisterReader(CodeUInt32, (ref BinaryDeserializationContext ctx, Type type, int depth) => ctx.ReadVarUInt());
        RegisterReader(CodeInt64, (ref BinaryDeserializationContext ctx, Type type, int depth) => ctx.ReadVarLong());
        RegisterReader(CodeUInt64, (ref BinaryDeserializationContext ctx, Type type, int depth) => ctx.ReadVarULong());
        RegisterReader(CodeFloat32, (ref BinaryDeserializationContext ctx, Type type, int depth) => ctx.ReadSingleUnsafe());
        RegisterReader(CodeFloat64, (ref BinaryDeserializationContext ctx, Type type, int depth) => ctx.ReadDoubleUnsafe());
        RegisterReader(CodeDecimal, (ref BinaryDeserializationContext ctx, Type type, int depth) => ctx.ReadDecimalUnsafe());
        RegisterReader(CodeChar, (ref BinaryDeserializationContext ctx, Type type, int depth) => ctx.ReadCharUnsafe());
        RegisterReader(CodeString, (ref BinaryDeserializationContext ctx, Type type, int depth) => ReadPlainString(ref ctx));
        // An intern reference is an index into the context's interned-string list. The list must
        // already hold that entry from the header or from an earlier registration in the body.
        RegisterReader(CodeStringInternRef, (ref BinaryDeserializationContext ctx, Type type, int depth) => ctx.GetInternedString((int)ctx.ReadVarUInt()));
        RegisterReader(CodeStringEmpty, (ref BinaryDeserializationContext ctx, Type type, int depth) => string.Empty);
        RegisterReader(CodeStringInternNew, (ref BinaryDeserializationContext ctx, Type type, int depth) => ReadAndRegisterInternedString(ref ctx));
        RegisterReader(CodeDateTime, (ref BinaryDeserializationContext ctx, Type type, int depth) => ctx.ReadDateTimeUnsafe());
        RegisterReader(CodeDateTimeOffset, (ref BinaryDeserializationContext ctx, Type type, int depth) => ctx.ReadDateTimeOffsetUnsafe());
        RegisterReader(CodeTimeSpan, (ref BinaryDeserializationContext ctx, Type type, int depth) => ctx.ReadTimeSpanUnsafe());
        RegisterReader(CodeGuid, (ref BinaryDeserializationContext ctx, Type type, int depth) => ctx.ReadGuidUnsafe());
        RegisterReader(CodeEnum, (ref BinaryDeserializationContext ctx, Type type, int depth) => ReadEnumValue(ref ctx, type));
        RegisterReader(CodeObject, ReadObject);
        // Resolves only to objects that were registered earlier by ReadObject or a populate step.
        // An id that has not been seen throws, and an id of zero or below yields null.
        RegisterReader(CodeObjectRef, (ref BinaryDeserializationContext ctx, Type type, int depth) => ctx.GetReferencedObject(ctx.ReadVarInt()));
        RegisterReader(CodeArray, ReadArray);
        RegisterReader(CodeDictionary, ReadDictionary);
        RegisterReader(CodeByteArray, (ref BinaryDeserializationContext ctx, Type type, int depth) => ReadByteArray(ref ctx));

        // Registers a reader for each fix-string code. Each reader closes over its own decoded
        // length, so no length is read at run time.
        for (byte code = FixStrFirstCode; code <= FixStrLastCode; code++)
        {
            var length = BinaryTypeCode.DecodeFixStrLength(code);
            RegisterReader(code, CreateFixStrReader(length));
        }
    }

    /// <summary>
    /// Creates the reader for one fix-string code. A zero length returns string.Empty without
    /// touching the buffer.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static TypeReader CreateFixStrReader(int length)
    {
        if (length == 0) return (ref BinaryDeserializationContext ctx, Type type, int depth) => string.Empty;

        return (ref BinaryDeserializationContext ctx, Type type, int depth) => ctx.ReadStringUtf8(length);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void RegisterReader(byte typeCode, TypeReader reader)
    {
        TypeReaders[typeCode] = reader;
    }

    #region Public API

    /// <summary>
    /// Deserializes a binary payload into an instance of <typeparamref name="T"/>.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T? Deserialize<T>(byte[] data) => Deserialize<T>(data.AsSpan(), AcBinarySerializerOptions.Default);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T? Deserialize<T>(byte[] data, AcBinarySerializerOptions options) => Deserialize<T>(data.AsSpan(), options);

    public static T? Deserialize<T>(ReadOnlySpan<byte> data) => Deserialize<T>(data, AcBinarySerializerOptions.Default);

    /// <summary>
    /// Empty input and a payload holding a single null code both give default without reading a
    /// header, so such payloads need no version byte. Any other payload must start with the header.
    /// </summary>
    public static T? Deserialize<T>(ReadOnlySpan<byte> data, AcBinarySerializerOptions options)
    {
        if (data.Length == 0) return default;
        if (data.Length == 1 && data[0] == CodeNull) return default;

        var targetType = typeof(T);
        var context = new BinaryDeserializationContext(data, options);

        try
        {
            // The header must be read before any value, because it sets HasMetadata and
            // HasReferenceHandling and loads the name and interned-string tables that later reads
            // index into.
            context.ReadHeader();
            var result = ReadValue(ref context, targetType, 0);
            // A result whose runtime type doesn't fit T throws InvalidCastException here, and the
            // general catch below wraps it with the read position.
            return (T?)result;
        }
        catch (AcBinaryDeserializationException)
        {
            // Exceptions already raised by this deserializer keep their own position and message.
            throw;
        }
        catch (Exception ex)
        {
            // Any other failure is wrapped with the target type name and the position reached when
            // it happened. This covers invalid UTF-8, a cast error or an exhausted execution
            // stack.
            throw new AcBinaryDeserializationException("Failed to deserialize binary data to type '" + targetType.Name + "': " + ex.Message, context.Position, targetType, ex);
        }
    }

    /// <summary>
    /// Deserializes a binary payload into an instance of <paramref name="targetType"/>.
    /// </summary>
    public static object? Deserialize(ReadOnlySpan<byte> data, Type targetType) => Deserialize(data, targetType, AcBinarySerializerOptions.Default);

    /// <summary>
    /// Non-generic form of Deserialize with the same empty and null handling and the same
    /// header-first order.
    /// </summary>
    public static object? Deserialize(ReadOnlySpan<byte> data, Type targetType, AcBinarySerializerOptions options)
    {
        if (data.Length == 0) return null;
        if (data.Length == 1 && data[0] == CodeNull) return null;

        var context = new BinaryDeserializationContext(data, options);

        try
        {
            context.ReadHeader();
            return ReadValue(ref context, targetType, 0);
        }
        catch (AcBinaryDeserializationException)
        {
            throw;
        }
        catch (Exception ex)
        {
            throw new AcBinaryDeserializationException("Failed to deserialize binary data to type '" + targetType.Name + "': " + ex.Message, context.Position, targetType, ex);
        }
    }

    /// <summary>
    /// Populates an existing object or list from a binary payload.
    /// </summary>
    public static void Populate<T>(byte[] data, T target) where T : class => Populate(data.AsSpan(), target, AcBinarySerializerOptions.Default);

    public static void Populate<T>(byte[] data, T target, AcBinarySerializerOptions options) where T : class => Populate(data.AsSpan(), target, options);

    public static void Populate<T>(ReadOnlySpan<byte> data, T target) where T : class => Populate(data, target, AcBinarySerializerOptions.Default);

    /// <summary>
    /// Writes payload data into an existing instance instead of creating a root object. Only an
    /// object root is accepted, or an array root when the target is an IList. The first value code
    /// is peeked so a mismatch is reported before that byte is consumed.
    /// </summary>
    public static void Populate<T>(ReadOnlySpan<byte> data, T target, AcBinarySerializerOptions options) where T : class
    {
        ArgumentNullException.ThrowIfNull(target);

        if (data.Length == 0) return;
        if (data.Length == 1 && data[0] == CodeNull) return;

        // Uses the runtime type rather than T, so properties declared on a derived class are
        // filled too.
        var targetType = target.GetType();
        var context = new BinaryDeserializationContext(data, options);

        try
        {
            context.ReadHeader();
            var typeCode = context.PeekByte();

            if (typeCode == CodeObject)
            {
                context.ReadByte();
                // The Type overload reads the optional reference id itself, because the object
                // code byte has just been consumed here.
                PopulateObject(ref context, target, targetType, 0);
            }
            else if (typeCode == CodeArray && target is IList targetList)
            {
                context.ReadByte();
                // A list root is cleared and refilled rather than matched item by item.
                PopulateList(ref context, targetList, targetType, 0);
            }
            else
            {
                throw new AcBinaryDeserializationException($"Cannot populate type '{targetType.Name}' from binary type code {typeCode}", context.Position, targetType, null);
            }
        }
        catch (AcBinaryDeserializationException)
        {
            throw;
        }
        catch (Exception ex)
        {
            throw new AcBinaryDeserializationException("Failed to populate object of type '" + targetType.Name + "': " + ex.Message, context.Position, targetType, ex);
        }
    }

    /// <summary>
    /// Populates an existing object or list from a binary payload, merging ID-keyed collections.
    /// </summary>
    public static void PopulateMerge<T>(ReadOnlySpan<byte> data, T target) where T : class => PopulateMerge(data, target, AcBinarySerializerOptions.Default);

    /// <summary>
    /// Works like Populate, except that nested collections of ID-keyed elements are merged by ID.
    /// Matching items are updated in place, new ones are appended and, when the options ask for it,
    /// items missing from the payload are removed.
    /// </summary>
    public static void PopulateMerge<T>(ReadOnlySpan<byte> data, T target, AcBinarySerializerOptions options) where T : class
    {
        ArgumentNullException.ThrowIfNull(target);

        if (data.Length == 0) return;
        if (data.Length == 1 && data[0] == CodeNull) return;

        // A null options argument falls back to the defaults here. RemoveOrphanedItems is copied
        // onto the context because the merge routines read it from there.
        var effectiveOptions = options ?? AcBinarySerializerOptions.Default;
        var targetType = target.GetType();
        var context = new BinaryDeserializationContext(data, effectiveOptions)
        {
            IsMergeMode = true,
            RemoveOrphanedItems = effectiveOptions.RemoveOrphanedItems
        };

        try
        {
            context.ReadHeader();
            var typeCode = context.PeekByte();

            if (typeCode == CodeObject)
            {
                context.ReadByte();
                PopulateObjectMerge(ref context, target, targetType, 0);
            }
            else if (typeCode == CodeArray && target is IList targetList)
            {
                context.ReadByte();
                PopulateListMerge(ref context, targetList, targetType, 0);
            }
            else
            {
                throw new AcBinaryDeserializationException($"Cannot populate type '{targetType.Name}' from binary type code {typeCode}", context.Position, targetType, null);
            }
        }
        catch (AcBinaryDeserializationException)
        {
            throw;
        }
        catch (Exception ex)
        {
            throw new AcBinaryDeserializationException("Failed to populate/merge object of type '" + targetType.Name + "': " + ex.Message, context.Position, targetType, ex);
        }
    }

    #endregion

    #region Value Readers

    /// <summary>
    /// Central dispatcher that reads one type code and returns the boxed value. Tiny ints and fix
    /// strings are decoded before the table lookup, and tiny ints go through ConvertToTargetType so
    /// they match the target's numeric type.
    /// </summary>
    private static object? ReadValue(ref BinaryDeserializationContext context, Type targetType, int depth)
    {
        // Every nested object, array or dictionary passes through here, so very deep nesting
        // throws InsufficientExecutionStackException before the thread's stack overflows.
        RuntimeHelpers.EnsureSufficientExecutionStack();
        // Reading past the last value gives null rather than an end-of-payload exception.
        if (context.IsAtEnd) return null;

        var typeCode = context.ReadByte();
        if (typeCode == CodeNull) return null;

        // A tiny int holds its value inside the code byte, so no payload follows it.
        if (BinaryTypeCode.IsTinyInt(typeCode))
        {
            var tinyValue = BinaryTypeCode.DecodeTinyInt(typeCode);
            return ConvertToTargetType(tinyValue, targetType);
        }

        // Fix strings are decoded here even though TypeReaders also holds readers for them.
        if (BinaryTypeCode.IsFixStr(typeCode))
        {
            var length = BinaryTypeCode.DecodeFixStrLength(typeCode);
            return length == 0 ? string.Empty : context.ReadStringUtf8(length);
        }

        var reader = TypeReaders[typeCode];
        if (reader != null) return reader(ref context, targetType, depth);

        // A code that falls in no range and has no reader stops the read.
        throw new AcBinaryDeserializationException($"Unknown type code: {typeCode}", context.Position, targetType, null);
    }

    /// <summary>
    /// A length prefix of zero means an empty string with no bytes after it. Strings read here are
    /// never added to the interned list, unlike property names sent with the same code.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static string ReadPlainString(ref BinaryDeserializationContext context)
    {
        var length = (int)context.ReadVarUInt();
        if (length == 0) return string.Empty;

        return context.ReadStringUtf8(length);
    }

    /// <summary>
    /// Reads a string that the writer also added to its interned table and registers it whatever
    /// its length, so later CodeStringInternRef indexes line up. A zero length returns before
    /// anything is registered.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static string ReadAndRegisterInternedString(ref BinaryDeserializationContext context)
    {
        var length = (int)context.ReadVarUInt();
        if (length == 0) return string.Empty;

        var value = context.ReadStringUtf8(length);
        context.RegisterInternedString(value);
        return value;
    }

    /// <summary>
    /// Used for property names sent with CodeString. The name is registered only when it is at
    /// least MinStringInternLength chars long, and the writer must apply the same rule for the
    /// interned indexes to agree. For example, with a minimum of 4 the name Id is not registered
    /// but Name is.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static string ReadAndInternString(ref BinaryDeserializationContext context)
    {
        var length = (int)context.ReadVarUInt();
        if (length == 0) return string.Empty;

        var value = context.ReadStringUtf8(length);
        if (value.Length >= context.MinStringInternLength)
        {
            context.RegisterInternedString(value);
        }

        return value;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static object ReadInt32Value(ref BinaryDeserializationContext context, Type targetType)
    {
        var value = context.ReadVarInt();
        return ConvertToTargetType(value, targetType);
    }

    /// <summary>
    /// Maps a decoded int to the exact boxed type the target needs, because compiled value-type
    /// setters unbox and would reject a boxed int for a long property. In the default unchecked
    /// context, -1 becomes 255 for a byte target and 18446744073709551615 for a ulong. Targets
    /// outside the listed TypeCodes, such as object, get the int itself.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static object ConvertToTargetType(int value, Type targetType)
    {
        var info = GetConversionInfo(targetType);
        // GetConversionInfo unwraps Nullable<TEnum> targets, so the value is built from the enum
        // type itself.
        if (info.IsEnum) return Enum.ToObject(info.UnderlyingType, value);

        return info.TypeCode switch
        {
            TypeCode.Int32 => (object)value,
            TypeCode.Int64 => (long)value,
            TypeCode.Int16 => (short)value,
            TypeCode.Byte => (byte)value,
            TypeCode.SByte => (sbyte)value,
            TypeCode.UInt16 => (ushort)value,
            TypeCode.UInt32 => (uint)value,
            TypeCode.UInt64 => (ulong)value,
            TypeCode.Double => (double)value,
            TypeCode.Single => (float)value,
            TypeCode.Decimal => (decimal)value,
            _ => value
        };
    }

    /// <summary>
    /// Caches an entry per requested type. int? and int get separate entries, but both resolve to
    /// Int32 with IsEnum false.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static TypeConversionInfo GetConversionInfo(Type targetType) => TypeConversionCache.GetOrAdd(targetType, type =>
    {
        var underlyingType = Nullable.GetUnderlyingType(type) ?? type;
        return new TypeConversionInfo(underlyingType, Type.GetTypeCode(underlyingType), underlyingType.IsEnum);
    });

    /// <summary>
    /// An enum value is CodeEnum followed by a second code, which is either a tiny int or CodeInt32
    /// with a zigzag VarInt. Any other inner code throws. A non-enum target receives the plain int.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static object ReadEnumValue(ref BinaryDeserializationContext context, Type targetType)
    {
        var info = GetConversionInfo(targetType);
        var typeCode = context.ReadByte();
        int value;

        if (BinaryTypeCode.IsTinyInt(typeCode))
        {
            value = BinaryTypeCode.DecodeTinyInt(typeCode);
        }
        else if (typeCode == CodeInt32)
        {
            value = context.ReadVarInt();
        }
        else
        {
            throw new AcBinaryDeserializationException($"Invalid enum encoding: {typeCode}", context.Position, targetType, null);
        }

        return info.IsEnum ? Enum.ToObject(info.UnderlyingType, value) : value;
    }

    /// <summary>
    /// A zero length returns the shared empty array. Otherwise the bytes are copied out, so the
    /// result does not refer to the input buffer.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static byte[] ReadByteArray(ref BinaryDeserializationContext context)
    {
        var length = (int)context.ReadVarUInt();
        if (length == 0) return Array.Empty<byte>();

        return context.ReadBytes(length);
    }

    #endregion

    #region Object Readers

    /// <summary>
    /// Builds a new instance for a CodeObject whose code byte is already consumed. When references
    /// are on, a reference id comes first, even for dictionary targets, which are then read as
    /// key/value pairs instead.
    /// </summary>
    private static object? ReadObject(ref BinaryDeserializationContext context, Type targetType, int depth)
    {
        // Nullable struct targets are unwrapped, so the underlying struct is created.
        targetType = Nullable.GetUnderlyingType(targetType) ?? targetType;

        var refId = -1;
        if (context.HasReferenceHandling)
        {
            refId = context.ReadVarInt();
        }

        // Dictionary-shaped targets are detected before metadata is looked up, so an object-coded
        // payload becomes a dictionary of the target's key and value types.
        if (JsonUtilities.IsDictionaryType(in targetType, out var keyType, out var valueType))
        {
            return ReadDictionaryAsObject(ref context, keyType, valueType, depth);
        }

        var metadata = GetTypeMetadata(targetType);
        var instance = CreateInstance(targetType, metadata);
        if (instance == null) return null;

        // Registers the instance before its properties are read. A CodeObjectRef inside it that
        // points back to it, forming a cycle, then resolves to this same object.
        if (refId > 0)
        {
            context.RegisterObject(refId, instance);
        }

        // The metadata overload is called directly because the reference id was already read
        // above.
        PopulateObject(ref context, instance, metadata, depth);
        return instance;
    }

    /// <summary>
    /// Entry for a populate root or a nested object whose code byte was consumed. It reads the
    /// optional reference id, binds that id to the existing target and then fills the target's
    /// properties.
    /// </summary>
    private static void PopulateObject(ref BinaryDeserializationContext context, object target, Type targetType, int depth)
    {
        var metadata = GetTypeMetadata(targetType);

        if (context.HasReferenceHandling)
        {
            var refId = context.ReadVarInt();
            if (refId > 0)
            {
                context.RegisterObject(refId, target);
            }
        }

        PopulateObject(ref context, target, metadata, depth);
    }

    /// <summary>
    /// Reads a property count, then name/value pairs. Names come from the header table by index
    /// when metadata is on, otherwise inline in one of the string encodings, and unknown names have
    /// their value skipped. An existing non-null reference-type object is filled in place and an
    /// existing growable IList is updated in place, so object identity is kept; every other value
    /// is read fresh and assigned.
    /// </summary>
    private static void PopulateObject(ref BinaryDeserializationContext context, object target, BinaryDeserializeTypeMetadata metadata, int depth)
    {
        RuntimeHelpers.EnsureSufficientExecutionStack();
        // ReadCount rejects a count larger than the remaining bytes before the loop starts.
        var propertyCount = context.ReadCount();
        var nextDepth = depth + 1;
        var targetType = target.GetType();
        // The runtime type is used only in messages; property lookups use the metadata the caller
        // passed in.
        var targetTypeName = targetType.Name;

        for (var i = 0; i < propertyCount; i++)
        {
            var propertyStart = context.Position;
            string propertyName;
            var headerIndex = -1;

            // With metadata on, a name costs one VarUInt index into the header's property-name
            // table.
            if (context.HasMetadata)
            {
                headerIndex = (int)context.ReadVarUInt();
                propertyName = context.GetPropertyName(headerIndex);
            }
            else
            {
                var nameCode = context.ReadByte();
                if (nameCode == CodeString)
                {
                    // CodeString names may be registered by ReadAndInternString, so every reader
                    // and skipper of names must treat them the same way.
                    propertyName = ReadAndInternString(ref context);
                }
                else if (nameCode == CodeStringInternRef)
                {
                    propertyName = context.GetInternedString((int)context.ReadVarUInt());
                }
                else if (nameCode == CodeStringEmpty)
                {
                    propertyName = string.Empty;
                }
                else if (nameCode == CodeStringInternNew)
                {
                    propertyName = ReadAndRegisterInternedString(ref context);
                }
                else if (BinaryTypeCode.IsFixStr(nameCode))
                {
                    var length = BinaryTypeCode.DecodeFixStrLength(nameCode);
                    propertyName = length == 0 ? string.Empty : context.ReadStringUtf8(length);
                }
                else
                {
                    throw new AcBinaryDeserializationException($"Expected string for property name, got: {nameCode} (0x{nameCode:X2}) at position {propertyStart}. " + $"Target: {targetTypeName}, PropertyIndex: {i}/{propertyCount}, Depth: {depth}", context.Position, targetType, null);
                }
            }

            // Lookups are ordinal and case-sensitive. A name the type lacks, or one marked to be
            // ignored, has its value skipped with SkipValue so the next name starts at the right
            // byte.
            if (!metadata.TryGetProperty(propertyName, out var propInfo) || propInfo == null)
            {
                SkipValue(ref context);
                continue;
            }

            var peekCode = context.PeekByte();

            // The code is only peeked here. If the property is null, the code is left for
            // ReadValue, which then creates a new object.
            if (peekCode == CodeObject && propInfo.IsComplexType && !propInfo.PropertyType.IsValueType)
            {
                var existingValue = propInfo.GetValue(target);
                if (existingValue != null)
                {
                    context.ReadByte();
                    PopulateObjectNested(ref context, existingValue, propInfo.PropertyType, nextDepth);
                    continue;
                }
            }

            // Arrays report IsFixedSize, so they fall through and are replaced by a new array.
            if (peekCode == CodeArray && propInfo.IsCollection)
            {
                if (propInfo.GetValue(target) is IList existingList && !existingList.IsFixedSize)
                {
                    context.ReadByte();
                    PopulateListOptimized(ref context, existingList, propInfo, nextDepth);
                    continue;
                }
            }

            // Kept for the error message, because ReadValue may have consumed bytes before the
            // cast failed.
            var positionBeforeRead = context.Position;
            try
            {
                var value = ReadValue(ref context, propInfo.PropertyType, nextDepth);
                propInfo.SetValue(target, value);
            }
            catch (InvalidCastException ex)
            {
                // A cast failure from the setter or from ConvertToTargetType is rethrown with the
                // property name, the header index, the peeked code and the list of target
                // properties. The exception carries the position from before the read.
                var assemblyName = targetType.Assembly.GetName();
                throw new AcBinaryDeserializationException(
                    $"Type mismatch for property '{propertyName}' (index {i}/{propertyCount}, headerIndex={headerIndex}) on '{targetTypeName}'. " +
                    $"Expected type: '{propInfo.PropertyType.FullName}'. " +
                    $"PeekCode before read: {peekCode} (0x{peekCode:X2}). " +
                    $"Position before read: {positionBeforeRead}, current: {context.Position}. " +
                    $"Depth: {depth}. " +
                    $"Target type: {targetType.FullName}, Assembly: {assemblyName.Name} v{assemblyName.Version}. " +
                    $"All target properties: [{string.Join(", ", metadata.PropertiesArray.Select(p => p.Name + ":" + p.PropertyType.Name))}]. " +
                    $"Error: {ex.Message}",
                    positionBeforeRead, propInfo.PropertyType, ex);
            }
        }
    }

    /// <summary>
    /// Takes the same steps as the Type overload of PopulateObject and is used for nested objects
    /// reached through a property.
    /// </summary>
    private static void PopulateObjectNested(ref BinaryDeserializationContext context, object target, Type targetType, int depth)
    {
        var metadata = GetTypeMetadata(targetType);

        if (context.HasReferenceHandling)
        {
            var refId = context.ReadVarInt();
            if (refId > 0)
            {
                context.RegisterObject(refId, target);
            }
        }

        PopulateObject(ref context, target, metadata, depth);
    }

    /// <summary>
    /// Merge counterpart of PopulateObject, which differs in two branches. A collection of ID-keyed
    /// elements is merged by MergeIIdCollection, and nested objects recurse into this merge method.
    /// Every other collection, including lists whose elements have no ID, is read fresh and
    /// replaces the existing value.
    /// </summary>
    private static void PopulateObjectMerge(ref BinaryDeserializationContext context, object target, Type targetType, int depth)
    {
        RuntimeHelpers.EnsureSufficientExecutionStack();
        var metadata = GetTypeMetadata(targetType);

        if (context.HasReferenceHandling)
        {
            var refId = context.ReadVarInt();
            if (refId > 0)
            {
                context.RegisterObject(refId, target);
            }
        }

        var propertyCount = context.ReadCount();
        var nextDepth = depth + 1;

        for (var i = 0; i < propertyCount; i++)
        {
            string propertyName;

            if (context.HasMetadata)
            {
                var headerIndex = (int)context.ReadVarUInt();
                propertyName = context.GetPropertyName(headerIndex);
            }
            else
            {
                var nameCode = context.ReadByte();
                if (nameCode == CodeString)
                {
                    propertyName = ReadAndInternString(ref context);
                }
                else if (nameCode == CodeStringInternRef)
                {
                    propertyName = context.GetInternedString((int)context.ReadVarUInt());
                }
                else if (nameCode == CodeStringEmpty)
                {
                    propertyName = string.Empty;
                }
                else if (nameCode == CodeStringInternNew)
                {
                    propertyName = ReadAndRegisterInternedString(ref context);
                }
                else if (BinaryTypeCode.IsFixStr(nameCode))
                {
                    var length = BinaryTypeCode.DecodeFixStrLength(nameCode);
                    propertyName = length == 0 ? string.Empty : context.ReadStringUtf8(length);
                }
                else
                {
                    throw new AcBinaryDeserializationException($"Expected string for property name, got: {nameCode} (0x{nameCode:X2})", context.Position, targetType, null);
                }
            }

            if (!metadata.TryGetProperty(propertyName, out var propInfo) || propInfo == null)
            {
                SkipValue(ref context);
                continue;
            }

            var peekCode = context.PeekByte();

            // Only a growable existing list can be merged. A null or fixed-size list falls through
            // and is replaced.
            if (propInfo.IsIIdCollection && peekCode == CodeArray)
            {
                if (propInfo.GetValue(target) is IList existingList && !existingList.IsFixedSize)
                {
                    context.ReadByte();
                    // Passes depth rather than nextDepth, because MergeIIdCollection adds one for
                    // its elements.
                    MergeIIdCollection(ref context, existingList, propInfo, depth);
                    continue;
                }
            }

            // Any non-null reference-type value other than string counts here, which is a broader
            // test than IsComplexType. The reference id, if any, is read inside the recursive
            // call.
            if (peekCode == CodeObject && !propInfo.PropertyType.IsPrimitive && !propInfo.PropertyType.IsValueType && propInfo.PropertyType != JsonUtilities.StringType)
            {
                var existingValue = propInfo.GetValue(target);
                if (existingValue != null)
                {
                    context.ReadByte();
                    PopulateObjectMerge(ref context, existingValue, propInfo.PropertyType, nextDepth);
                    continue;
                }
            }

            var value = ReadValue(ref context, propInfo.PropertyType, nextDepth);
            propInfo.SetValue(target, value);
        }
    }

    /// <summary>
    /// Merges an incoming list into existingList by element ID. Existing items are indexed by their
    /// non-default ID, and each incoming item with a matching ID has its non-null properties copied
    /// into the existing item, which stays in the list. Unmatched items, including those with a
    /// null or default ID, are appended. Example: existing IDs 1,2,3 and incoming 2,4 give
    /// 1,2(updated),3,4, or 2(updated),4 when RemoveOrphanedItems is set.
    /// </summary>
    private static void MergeIIdCollection(ref BinaryDeserializationContext context, IList existingList, BinaryPropertySetterInfo propInfo, int depth)
    {
        var elementType = propInfo.ElementType!;
        var idGetter = propInfo.ElementIdGetter!;
        var idType = propInfo.ElementIdType!;
        var existingCount = existingList.Count;

        var observableCollection = existingList as IAcObservableCollection;
        // Notifications are batched between BeginUpdate and the EndUpdate in the finally block,
        // which runs even when reading throws.
        observableCollection?.BeginUpdate();

        try
        {
            Dictionary<object, object>? existingById = null;

            // With an empty existing list no index is built, so every incoming item is appended.
            if (existingCount > 0)
            {
                existingById = new Dictionary<object, object>(existingCount);
                for (var i = 0; i < existingCount; i++)
                {
                    var existingItem = existingList[i];
                    if (existingItem == null) continue;

                    var existingId = idGetter(existingItem);
                    // Items with a null or default ID are left out of the index, so they are never
                    // matched and never removed as orphans. When two existing items share an ID,
                    // only the later one is indexed.
                    if (existingId != null && !JsonUtilities.IsDefaultValue(in existingId, in idType)) existingById[existingId] = existingItem;
                }
            }

            var count = context.ReadCount();
            var nextDepth = depth + 1;
            var metadata = GetTypeMetadata(elementType);
            // IDs are tracked only when orphan removal is on and the list had items, because
            // otherwise nothing could be removed.
            var seenIds = context.RemoveOrphanedItems && existingById != null ? new HashSet<object>(count) : null;

            for (var i = 0; i < count; i++)
            {
                var peekCode = context.PeekByte();

                if (peekCode != CodeObject)
                {
                    // A reference to an item read earlier (nested in another one) is matched by
                    // its ID like a full item, so a reload does not add it a second time.
                    var value = ReadValue(ref context, elementType, nextDepth);
                    // A null element is dropped rather than added.
                    if (value == null) continue;
                    // A value of a type other than the element type is appended without any ID
                    // check.
                    var valueId = elementType.IsInstanceOfType(value) ? idGetter(value) : null;
                    if (valueId != null && !JsonUtilities.IsDefaultValue(in valueId, in idType))
                    {
                        seenIds?.Add(valueId);
                        if (existingById != null && existingById.TryGetValue(valueId, out var matchingValue))
                        {
                            if (!ReferenceEquals(value, matchingValue)) CopyProperties(value, matchingValue, metadata);
                            continue;
                        }
                    }
                    existingList.Add(value);
                    continue;
                }

                context.ReadByte();
                // A new instance is always built and filled first and only afterwards compared by
                // ID. When the ID matches, its values are copied across and the new instance is
                // not added.
                var newItem = CreateInstance(elementType, metadata);
                if (newItem == null) continue;

                if (context.HasReferenceHandling)
                {
                    var refId = context.ReadVarInt();
                    // The id is registered before PopulateObject so that references to this item
                    // from within its own properties resolve.
                    if (refId > 0) context.RegisterObject(refId, newItem);
                }

                PopulateObject(ref context, newItem, metadata, nextDepth);

                // The ID is taken after population, from the values just read.
                var newId = idGetter(newItem);
                if (newId != null && !JsonUtilities.IsDefaultValue(in newId, in idType))
                {
                    seenIds?.Add(newId);

                    if (existingById != null && existingById.TryGetValue(newId, out var matchingItem))
                    {
                        CopyProperties(newItem, matchingItem, metadata);
                        continue;
                    }
                }

                existingList.Add(newItem);
            }

            // Existing items whose IDs never appeared in the payload are removed.
            if (context.RemoveOrphanedItems && existingById != null && seenIds != null)
            {
                var orphanedItems = new List<object>();
                foreach (var entry in existingById)
                {
                    if (!seenIds.Contains(entry.Key))
                    {
                        orphanedItems.Add(entry.Value);
                    }
                }

                foreach (var orphanedItem in orphanedItems)
                {
                    existingList.Remove(orphanedItem);
                }
            }
        }
        finally
        {
            observableCollection?.EndUpdate();
        }
    }

    /// <summary>
    /// Copies every mapped property from source to target but skips null values, so a property that
    /// is null in the incoming item never clears the existing value. Reference values such as
    /// nested lists are copied by reference and replace the target's own instance.
    /// </summary>
    private static void CopyProperties(object source, object target, BinaryDeserializeTypeMetadata metadata)
    {
        var properties = metadata.PropertiesArray;
        for (var i = 0; i < properties.Length; i++)
        {
            var property = properties[i];
            var value = property.GetValue(source);
            if (value != null) property.SetValue(target, value);
        }
    }

    /// <summary>
    /// Treats primitives, string, enums, Guid, DateTime, decimal, TimeSpan, DateTimeOffset and any
    /// Nullable&lt;T&gt; as simple. Every other type, structs and collections included, counts as
    /// complex.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool IsComplexType(Type type)
    {
        if (type.IsPrimitive) return false;
        if (type == JsonUtilities.StringType) return false;
        if (type.IsEnum) return false;
        if (type == JsonUtilities.GuidType) return false;
        if (type == JsonUtilities.DateTimeType) return false;
        if (type == JsonUtilities.DecimalType) return false;
        if (type == JsonUtilities.TimeSpanType) return false;
        if (type == JsonUtilities.DateTimeOffsetType) return false;
        if (Nullable.GetUnderlyingType(type) != null) return false;

        return true;
    }

    #endregion

    #region Collection Readers

    /// <summary>
    /// Updates an existing list index by index. An existing non-null item is filled in place when
    /// the incoming value is an object and the element type is a complex reference type; otherwise
    /// the value is read and replaces or extends the list. Extra trailing items are then removed.
    /// Example: with five existing items and three incoming, indexes 0 to 2 are updated and 3 and 4
    /// are removed.
    /// </summary>
    private static void PopulateListOptimized(ref BinaryDeserializationContext context, IList existingList, BinaryPropertySetterInfo propInfo, int depth)
    {
        // The element type falls back to object when none can be found.
        var elementType = propInfo.ElementType ?? typeof(object);
        var count = context.ReadCount();
        var nextDepth = depth + 1;

        var observableCollection = existingList as IAcObservableCollection;
        observableCollection?.BeginUpdate();

        try
        {
            var existingCount = existingList.Count;
            // Null for value-type or simple elements, which turns the in-place branch off.
            var elementMetadata = IsComplexType(elementType) && !elementType.IsValueType ? GetTypeMetadata(elementType) : null;

            for (var i = 0; i < count; i++)
            {
                var peekCode = context.PeekByte();

                // Only indexes that already existed can be updated in place.
                if (i < existingCount && peekCode == CodeObject && elementMetadata != null)
                {
                    var existingItem = existingList[i];
                    if (existingItem != null)
                    {
                        context.ReadByte();

                        if (context.HasReferenceHandling)
                        {
                            var refId = context.ReadVarInt();
                            if (refId > 0)
                            {
                                context.RegisterObject(refId, existingItem);
                            }
                        }

                        PopulateObject(ref context, existingItem, elementMetadata, nextDepth);
                        continue;
                    }
                }

                // Null values are written too, so a null in the payload replaces an existing item.
                var value = ReadValue(ref context, elementType, nextDepth);
                if (i < existingCount)
                {
                    existingList[i] = value;
                }
                else
                {
                    existingList.Add(value);
                }
            }

            // Removes from the end so that no element has to shift on each removal.
            while (existingList.Count > count)
            {
                existingList.RemoveAt(existingList.Count - 1);
            }
        }
        finally
        {
            observableCollection?.EndUpdate();
        }
    }

    /// <summary>
    /// Reads a CodeArray body into the target's shape. The result is a typed array, an IList
    /// created from the target type, a collection filled through its Add(element) method, or a list
    /// from JsonUtilities.GetOrCreateListFactory.
    /// </summary>
    private static object ReadArray(ref BinaryDeserializationContext context, Type targetType, int depth)
    {
        var elementType = JsonUtilities.GetCollectionElementType(in targetType) ?? typeof(object);
        var count = context.ReadCount();
        var nextDepth = depth + 1;

        // The typed fast path gives up on the first element with an unexpected code. The read
        // position is then rewound to the first element.
        if (targetType.IsArray && count > 0)
        {
            // The context is a struct, so this copy holds the position. The fast path registers no
            // strings or objects, so restoring the copy loses nothing.
            var savedContext = context;
            var primitiveArray = TryReadPrimitiveArray(ref context, elementType, count);
            if (primitiveArray != null) return primitiveArray;
            context = savedContext;
        }

        if (targetType.IsArray)
        {
            // Elements are read by ReadValue and stored with Array.SetValue, which boxes and
            // unboxes each one.
            var array = Array.CreateInstance(elementType, count);
            for (var i = 0; i < count; i++)
            {
                var value = ReadValue(ref context, elementType, nextDepth);
                array.SetValue(value, i);
            }

            return array;
        }

        IList? list = null;
        object? createdInstance = null;
        try
        {
            // A failing constructor is ignored. A non-list collection is filled through its Add
            // method when it has one; otherwise a list for the element type is used instead. The
            // result then may not be the declared concrete type.
            createdInstance = Activator.CreateInstance(targetType);
            if (createdInstance is IList createdList) list = createdList;
        }
        catch
        {
        }

        // Only an Add method whose parameter is exactly the element type is found, and it is
        // invoked through reflection for each element.
        var addMethod = list == null && createdInstance != null ? targetType.GetMethod("Add", new[] { elementType }) : null;
        if (addMethod != null)
        {
            for (var i = 0; i < count; i++)
            {
                var value = ReadValue(ref context, elementType, nextDepth);
                addMethod.Invoke(createdInstance, new[] { value });
            }

            return createdInstance!;
        }

        // Reached when the instance is an IList, or when creation failed or the instance is
        // neither an IList nor has a matching Add.
        list ??= JsonUtilities.GetOrCreateListFactory(in elementType)();

        var observableCollection = list as IAcObservableCollection;
        observableCollection?.BeginUpdate();

        try
        {
            for (var i = 0; i < count; i++)
            {
                var value = ReadValue(ref context, elementType, nextDepth);
                list.Add(value);
            }
        }
        finally
        {
            observableCollection?.EndUpdate();
        }

        return list;
    }

    /// <summary>
    /// Fast path for int, long, double, bool, Guid, decimal and DateTime arrays that fills a typed
    /// array without boxing. It returns null at the first code that isn't expected for the element
    /// type, or when the element type isn't covered, and the caller then rewinds and reads
    /// generally. Example: an int[] holding 1 and 500 succeeds when 1 arrives as a tiny int and 500
    /// as CodeInt32 with a VarInt.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static Array? TryReadPrimitiveArray(ref BinaryDeserializationContext context, Type elementType, int count)
    {
        if (elementType == JsonUtilities.IntType)
        {
            var intArray = new int[count];
            for (var i = 0; i < count; i++)
            {
                var typeCode = context.ReadByte();
                if (BinaryTypeCode.IsTinyInt(typeCode)) intArray[i] = BinaryTypeCode.DecodeTinyInt(typeCode);
                else if (typeCode == CodeInt32) intArray[i] = context.ReadVarInt();
                else return null;
            }

            return intArray;
        }

        // Double elements accept only CodeFloat64, so a value written as CodeFloat32 sends the
        // whole array down the slow path.
        if (elementType == JsonUtilities.DoubleType)
        {
            var doubleArray = new double[count];
            for (var i = 0; i < count; i++)
            {
                var typeCode = context.ReadByte();
                if (typeCode != CodeFloat64) return null;
                doubleArray[i] = context.ReadDoubleUnsafe();
            }

            return doubleArray;
        }

        // Long elements accept tiny ints, CodeInt32 and CodeInt64, and each is widened to long.
        if (elementType == JsonUtilities.LongType)
        {
            var longArray = new long[count];
            for (var i = 0; i < count; i++)
            {
                var typeCode = context.ReadByte();
                if (BinaryTypeCode.IsTinyInt(typeCode)) longArray[i] = BinaryTypeCode.DecodeTinyInt(typeCode);
                else if (typeCode == CodeInt32) longArray[i] = context.ReadVarInt();
                else if (typeCode == CodeInt64) longArray[i] = context.ReadVarLong();
                else return null;
            }

            return longArray;
        }

        // Booleans are stored as the bare true and false codes with no payload.
        if (elementType == JsonUtilities.BoolType)
        {
            var boolArray = new bool[count];
            for (var i = 0; i < count; i++)
            {
                var typeCode = context.ReadByte();
                if (typeCode == CodeTrue) boolArray[i] = true;
                else if (typeCode == CodeFalse) boolArray[i] = false;
                else return null;
            }

            return boolArray;
        }

        if (elementType == JsonUtilities.GuidType)
        {
            var guidArray = new Guid[count];
            for (var i = 0; i < count; i++)
            {
                var typeCode = context.ReadByte();
                if (typeCode != CodeGuid) return null;
                guidArray[i] = context.ReadGuidUnsafe();
            }

            return guidArray;
        }

        if (elementType == JsonUtilities.DecimalType)
        {
            var decimalArray = new decimal[count];
            for (var i = 0; i < count; i++)
            {
                var typeCode = context.ReadByte();
                if (typeCode != CodeDecimal) return null;
                decimalArray[i] = context.ReadDecimalUnsafe();
            }

            return decimalArray;
        }

        if (elementType == JsonUtilities.DateTimeType)
        {
            var dateTimeArray = new DateTime[count];
            for (var i = 0; i < count; i++)
            {
                var typeCode = context.ReadByte();
                if (typeCode != CodeDateTime) return null;
                dateTimeArray[i] = context.ReadDateTimeUnsafe();
            }

            return dateTimeArray;
        }

        return null;
    }

    /// <summary>
    /// Replaces a list's contents by clearing it and then appending each value read, all within one
    /// observable update batch.
    /// </summary>
    private static void PopulateList(ref BinaryDeserializationContext context, IList targetList, Type listType, int depth)
    {
        var elementType = JsonUtilities.GetCollectionElementType(in listType) ?? typeof(object);

        var observableCollection = targetList as IAcObservableCollection;
        observableCollection?.BeginUpdate();

        try
        {
            targetList.Clear();

            var count = context.ReadCount();
            var nextDepth = depth + 1;
            for (var i = 0; i < count; i++)
            {
                var value = ReadValue(ref context, elementType, nextDepth);
                targetList.Add(value);
            }
        }
        finally
        {
            observableCollection?.EndUpdate();
        }
    }

    /// <summary>
    /// Root-level merge for a list. When the elements have no ID info or no property named Id, it
    /// falls back to PopulateList, which clears and refills. Otherwise a setter info named Items is
    /// built around a compiled Id getter, so MergeIIdCollection runs just as it does for a
    /// property.
    /// </summary>
    private static void PopulateListMerge(ref BinaryDeserializationContext context, IList targetList, Type listType, int depth)
    {
        var elementType = JsonUtilities.GetCollectionElementType(in listType) ?? typeof(object);
        var (isId, idType) = JsonUtilities.GetIdInfo(in elementType);

        if (!isId || idType == null)
        {
            PopulateList(ref context, targetList, listType, depth);
            return;
        }

        var idProperty = elementType.GetProperty("Id");
        if (idProperty == null)
        {
            PopulateList(ref context, targetList, listType, depth);
            return;
        }

        var idGetter = CreateCompiledGetter(elementType, idProperty);
        var listPropInfo = new BinaryPropertySetterInfo("Items", elementType, true, elementType, idType, idGetter);
        MergeIIdCollection(ref context, targetList, listPropInfo, depth);
    }

    /// <summary>
    /// A target that isn't a recognised dictionary type is read as a dictionary with string keys
    /// and object values.
    /// </summary>
    private static object ReadDictionary(ref BinaryDeserializationContext context, Type targetType, int depth)
    {
        if (!JsonUtilities.IsDictionaryType(in targetType, out var keyType, out var valueType))
        {
            keyType = typeof(string);
            valueType = typeof(object);
        }

        return ReadDictionaryAsObject(ref context, keyType, valueType, depth);
    }

    /// <summary>
    /// Closes JsonUtilities.DictionaryGenericType over keyType and valueType, creates it and then
    /// reads count key/value pairs.
    /// </summary>
    private static object ReadDictionaryAsObject(ref BinaryDeserializationContext context, Type keyType, Type valueType, int depth)
    {
        var dictionaryType = JsonUtilities.DictionaryGenericType.MakeGenericType(keyType, valueType);
        var dictionary = (IDictionary)Activator.CreateInstance(dictionaryType)!;

        var count = context.ReadCount();
        var nextDepth = depth + 1;
        for (var i = 0; i < count; i++)
        {
            var key = ReadValue(ref context, keyType, nextDepth);
            var value = ReadValue(ref context, valueType, nextDepth);
            // Both key and value are read before the null-key check, so a pair with a null key is
            // dropped without losing position.
            if (key != null) dictionary.Add(key, value);
        }

        return dictionary;
    }

    #endregion

    #region Skip

    /// <summary>
    /// Advances past one value of any code without building it, and each case must consume exactly
    /// the bytes its reader does. The interned-string cases still register their strings, because
    /// later intern references count on every registration having happened.
    /// </summary>
    private static void SkipValue(ref BinaryDeserializationContext context)
    {
        RuntimeHelpers.EnsureSufficientExecutionStack();
        var typeCode = context.ReadByte();
        if (typeCode == CodeNull) return;
        if (BinaryTypeCode.IsTinyInt(typeCode)) return;

        if (BinaryTypeCode.IsFixStr(typeCode))
        {
            var length = BinaryTypeCode.DecodeFixStrLength(typeCode);
            // Fix strings carry no length prefix, so only the decoded length is skipped.
            if (length > 0) context.Skip(length);
            return;
        }

        switch (typeCode)
        {
            case CodeTrue:
            case CodeFalse:
            case CodeStringEmpty:
                return;
            case CodeInt8:
            case CodeUInt8:
                context.Skip(1);
                return;
            case CodeInt16:
            case CodeUInt16:
            case CodeChar:
                context.Skip(2);
                return;
            case CodeInt32:
                context.ReadVarInt();
                return;
            case CodeUInt32:
                context.ReadVarUInt();
                return;
            case CodeFloat32:
                context.Skip(4);
                return;
            case CodeInt64:
                context.ReadVarLong();
                return;
            case CodeUInt64:
                context.ReadVarULong();
                return;
            case CodeFloat64:
            case CodeTimeSpan:
                context.Skip(8);
                return;
            // DateTime takes eight tick bytes and one kind byte, matching ReadDateTimeUnsafe.
            case CodeDateTime:
                context.Skip(9);
                return;
            // DateTimeOffset takes eight UTC tick bytes and a two-byte offset in minutes.
            case CodeDateTimeOffset:
                context.Skip(10);
                return;
            // decimal and Guid take sixteen bytes each.
            case CodeDecimal:
            case CodeGuid:
                context.Skip(16);
                return;
            case CodeString:
                SkipPlainString(ref context);
                return;
            case CodeStringInternRef:
                context.ReadVarUInt();
                return;
            case CodeStringInternNew:
                SkipAndRegisterInternedString(ref context);
                return;
            case CodeByteArray:
                // checked turns a length above int.MaxValue into an OverflowException instead of a
                // negative skip.
                var byteCount = checked((int)context.ReadVarUInt());
                context.Skip(byteCount);
                return;
            // The enum's inner code is either a tiny int with no payload or CodeInt32 with a
            // VarInt.
            case CodeEnum:
                var enumCode = context.ReadByte();
                if (BinaryTypeCode.IsTinyInt(enumCode)) return;
                if (enumCode == CodeInt32) context.ReadVarInt();
                return;
            case CodeObject:
                SkipObject(ref context);
                return;
            // A reference carries only its id, so nothing is resolved or registered here.
            case CodeObjectRef:
                context.ReadVarInt();
                return;
            case CodeArray:
                SkipArray(ref context);
                return;
            case CodeDictionary:
                SkipDictionary(ref context);
                return;
            // A code with no case here is treated as having no payload.
            default:
                return;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void SkipPlainString(ref BinaryDeserializationContext context)
    {
        var length = (int)context.ReadVarUInt();
        if (length > 0)
        {
            context.Skip(length);
        }
    }

    /// <summary>
    /// Skip variant that still decodes and registers the string, so the interned indexes stay in
    /// step with a full read.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void SkipAndRegisterInternedString(ref BinaryDeserializationContext context)
    {
        var length = (int)context.ReadVarUInt();
        if (length == 0) return;

        var value = context.ReadStringUtf8(length);
        context.RegisterInternedString(value);
    }

    /// <summary>
    /// Skip variant of ReadAndInternString with the same length rule, so skipping a property name
    /// registers exactly what reading it would.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void SkipAndInternString(ref BinaryDeserializationContext context)
    {
        var length = (int)context.ReadVarUInt();
        if (length == 0) return;

        var value = context.ReadStringUtf8(length);
        if (value.Length >= context.MinStringInternLength)
        {
            context.RegisterInternedString(value);
        }
    }

    /// <summary>
    /// Mirrors the object layout read by PopulateObject: an optional reference id, a count, then a
    /// name and value per property. A CodeStringEmpty name has no payload, so it needs no branch.
    /// </summary>
    private static void SkipObject(ref BinaryDeserializationContext context)
    {
        if (context.HasReferenceHandling)
        {
            context.ReadVarInt();
        }

        var propertyCount = (int)context.ReadVarUInt();
        for (var i = 0; i < propertyCount; i++)
        {
            // With metadata on, each name is just a table index, so only the VarUInt is read.
            if (context.HasMetadata)
            {
                context.ReadVarUInt();
            }
            else
            {
                // Without metadata, the name encodings match those in PopulateObject; each
                // consumes the same bytes and registers the same interned strings.
                var nameCode = context.ReadByte();
                if (nameCode == CodeString)
                {
                    SkipAndInternString(ref context);
                }
                else if (nameCode == CodeStringInternRef)
                {
                    context.ReadVarUInt();
                }
                else if (nameCode == CodeStringInternNew)
                {
                    SkipAndRegisterInternedString(ref context);
                }
                else if (BinaryTypeCode.IsFixStr(nameCode))
                {
                    var length = BinaryTypeCode.DecodeFixStrLength(nameCode);
                    if (length > 0) context.Skip(length);
                }
            }

            SkipValue(ref context);
        }
    }

    /// <summary>
    /// An array body is a count followed by that many values.
    /// </summary>
    private static void SkipArray(ref BinaryDeserializationContext context)
    {
        var count = (int)context.ReadVarUInt();
        for (var i = 0; i < count; i++)
        {
            SkipValue(ref context);
        }
    }

    /// <summary>
    /// A dictionary body is a count followed by a key and a value for each pair, so two values are
    /// skipped per entry.
    /// </summary>
    private static void SkipDictionary(ref BinaryDeserializationContext context)
    {
        var count = (int)context.ReadVarUInt();
        for (var i = 0; i < count; i++)
        {
            SkipValue(ref context);
            SkipValue(ref context);
        }
    }

    #endregion

    #region Type Helpers

    /// <summary>
    /// GetOrAdd may build the metadata twice under contention, but only one instance is kept and
    /// returned to every caller.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static BinaryDeserializeTypeMetadata GetTypeMetadata(Type type) => TypeMetadataCache.GetOrAdd(type, t => new BinaryDeserializeTypeMetadata(t));

    /// <summary>
    /// Uses the compiled parameterless constructor when the metadata has one; any other type goes
    /// to Activator. A missing constructor is reported with position 0 because the context isn't
    /// available here.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static object? CreateInstance(Type type, BinaryDeserializeTypeMetadata metadata)
    {
        if (metadata.CompiledConstructor != null) return metadata.CompiledConstructor();

        try
        {
            return Activator.CreateInstance(type);
        }
        catch (MissingMethodException ex)
        {
            throw new AcBinaryDeserializationException("Cannot create instance of type '" + type.FullName + "' because it does not have a parameterless constructor.", 0, type, ex);
        }
    }

    /// <summary>
    /// Builds a delegate that casts its object argument to declaringType, reads prop and boxes the
    /// result, so no reflection call is made per access.
    /// </summary>
    private static Func<object, object?> CreateCompiledGetter(Type declaringType, PropertyInfo prop)
    {
        var objParam = Expression.Parameter(typeof(object), "obj");
        var typedObj = Expression.Convert(objParam, declaringType);
        var propertyAccess = Expression.Property(typedObj, prop);
        var boxed = Expression.Convert(propertyAccess, typeof(object));
        return Expression.Lambda<Func<object, object?>>(boxed, objParam).Compile();
    }

    #endregion

    #region Deserialization Context

    /// <summary>
    /// Cursor over the payload plus the per-call tables. As a ref struct holding a ReadOnlySpan it
    /// lives only on the stack and is passed by ref, so every reader moves the same position. A
    /// plain assignment copies it, which ReadArray uses to rewind.
    /// </summary>
    internal ref struct BinaryDeserializationContext
    {
        private readonly ReadOnlySpan<byte> _buffer;
        private int _position;
        /// <summary>
        /// The index order is the table shared with the writer: header entries come first, then
        /// strings registered while reading, in the order they are met.
        /// </summary>
        private List<string>? _internedStrings;
        /// <summary>
        /// Filled only from the header when metadata is on; property names in the body are indexes
        /// into it.
        /// </summary>
        private List<string>? _propertyNames;
        /// <summary>
        /// Maps positive reference ids to instances already created or populated, and is created on
        /// first registration.
        /// </summary>
        private Dictionary<int, object>? _objectReferences;
        /// <summary>
        /// Maps the hash of a string's bytes to the last string decoded for that hash. It is
        /// created on first use and holds one entry per hash.
        /// </summary>
        private Dictionary<int, string>? _stringCache;
        private readonly byte _minStringInternLength;
        private readonly bool _useStringCaching;
        private readonly int _maxCachedStringLength;

        public bool HasMetadata { get; private set; }
        public bool HasReferenceHandling { get; private set; }
        public bool IsMergeMode { get; set; }
        public bool RemoveOrphanedItems { get; set; }

        public bool IsAtEnd => _position >= _buffer.Length;
        public int Position => _position;
        public byte MinStringInternLength => _minStringInternLength;

        public BinaryDeserializationContext(ReadOnlySpan<byte> data) : this(data, AcBinarySerializerOptions.Default)
        {
        }

        public BinaryDeserializationContext(ReadOnlySpan<byte> data, AcBinarySerializerOptions options)
        {
            _buffer = data;
            _position = 0;
            _internedStrings = null;
            _propertyNames = null;
            _objectReferences = null;
            _stringCache = null;
            HasMetadata = false;
            HasReferenceHandling = false;
            IsMergeMode = false;
            RemoveOrphanedItems = false;
            _minStringInternLength = options.MinStringInternLength;
            _useStringCaching = options.UseStringCaching;
            _maxCachedStringLength = options.MaxCachedStringLength;
        }

        /// <summary>
        /// Reads the version byte and the header marker, sets the feature flags, then loads the
        /// property-name table and the interned-string table in that order. Only a flag marker can
        /// enable interned strings; the two whole-byte markers never do.
        /// </summary>
        public void ReadHeader()
        {
            // Both a version byte and a marker byte are required.
            if (_buffer.Length < 2)
            {
                throw new AcBinaryDeserializationException("Binary payload is too short to contain a header.", 0, null, null);
            }

            var version = ReadByteInternal();
            if (version != FormatVersion)
            {
                throw new AcBinaryDeserializationException($"Unsupported binary format version '{version}'. Expected '{FormatVersion}'.", _position - 1, null, null);
            }

            var marker = ReadByteInternal();
            var hasMetadata = false;
            var hasInternedStrings = false;

            // Both whole-byte markers turn reference handling on.
            if (marker == HeaderMetadataAndReferences)
            {
                hasMetadata = true;
                HasReferenceHandling = true;
            }
            else if (marker == HeaderReferencesOnly)
            {
                HasReferenceHandling = true;
            }
            else if ((marker & HeaderFlagsMarkerMask) == HeaderFlagsMarker)
            {
                // The low nibble holds independent bits, so any combination of metadata,
                // references and interned strings can be signalled.
                var flags = (byte)(marker & HeaderFlagsMask);
                hasMetadata = (flags & HeaderFlagMetadata) != 0;
                HasReferenceHandling = (flags & HeaderFlagReferences) != 0;
                hasInternedStrings = (flags & HeaderFlagInternedStrings) != 0;
            }
            else
            {
                throw new AcBinaryDeserializationException($"Unsupported binary header marker '{marker}'.", _position - 1, null, null);
            }

            HasMetadata = hasMetadata;

            // Each name is a VarUInt length followed by UTF-8 bytes, and indexes read later are
            // checked against this count.
            if (hasMetadata)
            {
                var propertyNameCount = ReadCount();
                _propertyNames = new List<string>(propertyNameCount);
                for (var i = 0; i < propertyNameCount; i++)
                {
                    _propertyNames.Add(ReadHeaderString());
                }
            }

            // Strings registered later in the body are appended after these, so their indexes
            // start at the header count.
            if (hasInternedStrings)
            {
                var internedCount = ReadCount();
                _internedStrings = new List<string>(internedCount);
                for (var i = 0; i < internedCount; i++)
                {
                    _internedStrings.Add(ReadHeaderString());
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte ReadByte() => ReadByteInternal();

        /// <summary>
        /// Every single-byte read passes this check, so running off the end raises a
        /// deserialization exception that carries the position.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private byte ReadByteInternal()
        {
            if (_position >= _buffer.Length)
            {
                throw new AcBinaryDeserializationException("Unexpected end of binary payload.", _position, null, null);
            }

            return _buffer[_position++];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte PeekByte()
        {
            if (_position >= _buffer.Length)
            {
                throw new AcBinaryDeserializationException("Unexpected end of binary payload.", _position, null, null);
            }

            return _buffer[_position];
        }

        /// <summary>
        /// Multi-byte fixed-width values are little-endian. Each reader checks availability before
        /// slicing and advances the position only after reading.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public short ReadInt16Unsafe()
        {
            EnsureAvailable(2);
            var value = BinaryPrimitives.ReadInt16LittleEndian(_buffer.Slice(_position, 2));
            _position += 2;
            return value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ushort ReadUInt16Unsafe()
        {
            EnsureAvailable(2);
            var value = BinaryPrimitives.ReadUInt16LittleEndian(_buffer.Slice(_position, 2));
            _position += 2;
            return value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public char ReadCharUnsafe()
        {
            EnsureAvailable(2);
            var value = (char)BinaryPrimitives.ReadUInt16LittleEndian(_buffer.Slice(_position, 2));
            _position += 2;
            return value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float ReadSingleUnsafe()
        {
            EnsureAvailable(4);
            var bits = BinaryPrimitives.ReadInt32LittleEndian(_buffer.Slice(_position, 4));
            _position += 4;
            return BitConverter.Int32BitsToSingle(bits);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public double ReadDoubleUnsafe()
        {
            EnsureAvailable(8);
            var bits = BinaryPrimitives.ReadInt64LittleEndian(_buffer.Slice(_position, 8));
            _position += 8;
            return BitConverter.Int64BitsToDouble(bits);
        }

        /// <summary>
        /// A decimal is four 32-bit parts: the low, middle and high words of the 96-bit integer,
        /// then a flags word. The flags word's top bit is the sign, and its bits from 16 upward
        /// hold the scale, masked to seven bits.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public decimal ReadDecimalUnsafe()
        {
            EnsureAvailable(16);
            var parts = MemoryMarshal.Cast<byte, int>(_buffer.Slice(_position, 16));
            var lo = parts[0];
            var mid = parts[1];
            var hi = parts[2];
            var flags = parts[3];
            var isNegative = (flags & int.MinValue) != 0;
            var scale = (byte)((flags >> 16) & 127);
            _position += 16;
            return new decimal(lo, mid, hi, isNegative, scale);
        }

        /// <summary>
        /// Eight bytes of ticks followed by one byte cast directly to DateTimeKind.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public DateTime ReadDateTimeUnsafe()
        {
            EnsureAvailable(9);
            var ticks = BinaryPrimitives.ReadInt64LittleEndian(_buffer.Slice(_position, 8));
            var kind = (DateTimeKind)_buffer[_position + 8];
            _position += 9;
            return new DateTime(ticks, kind);
        }

        /// <summary>
        /// Stored as UTC ticks plus offset minutes, so the UTC instant is rebuilt and then
        /// expressed at that offset. Example: 12:00 UTC with 120 minutes gives 14:00 +02:00.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public DateTimeOffset ReadDateTimeOffsetUnsafe()
        {
            EnsureAvailable(10);
            var utcTicks = BinaryPrimitives.ReadInt64LittleEndian(_buffer.Slice(_position, 8));
            var offsetMinutes = BinaryPrimitives.ReadInt16LittleEndian(_buffer.Slice(_position + 8, 2));
            _position += 10;
            var utcDateTime = new DateTime(utcTicks, DateTimeKind.Utc);
            return new DateTimeOffset(utcDateTime).ToOffset(TimeSpan.FromMinutes((long)offsetMinutes));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TimeSpan ReadTimeSpanUnsafe()
        {
            EnsureAvailable(8);
            var ticks = BinaryPrimitives.ReadInt64LittleEndian(_buffer.Slice(_position, 8));
            _position += 8;
            return new TimeSpan(ticks);
        }

        /// <summary>
        /// Sixteen bytes in the layout the Guid(ReadOnlySpan&lt;byte&gt;) constructor expects.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Guid ReadGuidUnsafe()
        {
            EnsureAvailable(16);
            var value = new Guid(_buffer.Slice(_position, 16));
            _position += 16;
            return value;
        }

        /// <summary>
        /// ZigZag decoding, where the low bit is the sign. Raw 4 gives 2, raw 3 gives 1 XOR -1 =
        /// -2, and raw 1 gives -1.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int ReadVarInt()
        {
            var raw = ReadVarUInt();
            return (int)(raw >> 1) ^ -(int)(raw & 1);
        }

        /// <summary>
        /// Every element in the body takes at least one byte, so a count above the bytes left can't
        /// be valid. Rejecting it here stops a corrupt count from sizing lists and arrays before
        /// any element is read.
        /// </summary>
        public int ReadCount()
        {
            var count = ReadVarUInt();
            if (count > (uint)(_buffer.Length - _position))
            {
                throw new AcBinaryDeserializationException($"Element count '{count}' exceeds the remaining payload length.", _position, null, null);
            }

            return (int)count;
        }

        /// <summary>
        /// Seven value bits per byte, low group first, with the high bit set when another byte
        /// follows. One- and two-byte values are decoded inline and longer ones go to
        /// ReadVarUIntSlow. Example: 0xAC 0x02 gives 0x2C | (2 &lt;&lt; 7) = 300.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public uint ReadVarUInt()
        {
            var first = _buffer[_position];
            if ((first & 0x80) == 0)
            {
                _position++;
                return first;
            }

            // When the second byte is missing or also has its high bit set, ReadVarUIntSlow starts
            // over from the first byte.
            if (_position + 1 < _buffer.Length)
            {
                var second = _buffer[_position + 1];
                if ((second & 0x80) == 0)
                {
                    _position += 2;
                    return (first & 0x7Fu) | ((uint)second << 7);
                }
            }

            return ReadVarUIntSlow();
        }

        /// <summary>
        /// General loop that reads through the bounds-checked ReadByteInternal and throws when
        /// continuation bytes run past the shift limit.
        /// </summary>
        private uint ReadVarUIntSlow()
        {
            var result = 0u;
            var shift = 0;

            while (true)
            {
                var b = ReadByteInternal();
                result |= (b & 0x7Fu) << shift;
                if ((b & 0x80) == 0)
                {
                    break;
                }

                shift += 7;
                if (shift > 35)
                {
                    throw new AcBinaryDeserializationException("Invalid VarUInt encoding.", _position, null, null);
                }
            }

            return result;
        }

        /// <summary>
        /// ZigZag over the 64-bit value, as in ReadVarInt.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public long ReadVarLong()
        {
            var raw = ReadVarULong();
            return (long)(raw >> 1) ^ -(long)(raw & 1);
        }

        /// <summary>
        /// Uses the same seven-bit groups as ReadVarUInt in a 64-bit accumulator, always reading
        /// through the checked byte reader.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ulong ReadVarULong()
        {
            var result = 0ul;
            var shift = 0;

            while (true)
            {
                var b = ReadByteInternal();
                result |= (ulong)(b & 0x7F) << shift;
                if ((b & 0x80) == 0)
                {
                    break;
                }

                shift += 7;
                if (shift > 70)
                {
                    throw new AcBinaryDeserializationException("Invalid VarULong encoding.", _position, null, null);
                }
            }

            return result;
        }

        /// <summary>
        /// Copies the requested bytes into a new array. The array can be allocated uninitialised
        /// because CopyTo fills every byte.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte[] ReadBytes(int length)
        {
            if (length == 0) return Array.Empty<byte>();

            EnsureAvailable(length);
            var result = GC.AllocateUninitializedArray<byte>(length);
            _buffer.Slice(_position, length).CopyTo(result);
            _position += length;
            return result;
        }

        /// <summary>
        /// Decodes length UTF-8 bytes after checking they are present. Short strings go through the
        /// per-call cache when caching is enabled; longer ones are decoded directly.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string ReadStringUtf8(int length)
        {
            if (length == 0) return string.Empty;

            EnsureAvailable(length);

            // Caching is chosen per call from the options: UseStringCaching must be on and the
            // byte length no more than MaxCachedStringLength.
            if (_useStringCaching && length <= _maxCachedStringLength)
            {
                return ReadStringUtf8Cached(length);
            }

            var value = Utf8NoBom.GetString(_buffer.Slice(_position, length));
            _position += length;
            return value;
        }

        /// <summary>
        /// On a miss, or when the bytes differ from the cached text, the newly decoded string
        /// replaces whatever was stored under that hash.
        /// </summary>
        private string ReadStringUtf8Cached(int length)
        {
            var bytes = _buffer.Slice(_position, length);
            var hash = ComputeStringHashFull(bytes);

            _stringCache ??= new Dictionary<int, string>(128);

            // The cache is keyed only by a 32-bit hash, and the length check compares UTF-16 chars
            // with UTF-8 bytes. A hit is therefore only plausible for ASCII text, and it is used
            // only when the bytes match the cached text.
            if (_stringCache.TryGetValue(hash, out var cached) && cached.Length == length && Ascii.Equals(bytes, cached.AsSpan()))
            {
                _position += length;
                return cached;
            }

            var value = Utf8NoBom.GetString(bytes);
            _stringCache[hash] = value;
            _position += length;
            return value;
        }

        /// <summary>
        /// HashCode is seeded per process, so these hashes are only comparable within one run.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int ComputeStringHashFull(ReadOnlySpan<byte> data)
        {
            var hash = new HashCode();
            hash.AddBytes(data);
            return hash.ToHashCode();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Skip(int count)
        {
            EnsureAvailable(count);
            _position += count;
        }

        /// <summary>
        /// Returns the index the new string received, which is the count before the add.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int RegisterInternedString(string value)
        {
            _internedStrings ??= new List<string>();
            _internedStrings.Add(value);
            return _internedStrings.Count - 1;
        }

        /// <summary>
        /// The unsigned compare rejects negative indexes along with those past the end; for
        /// example, -1 becomes 4294967295.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string GetInternedString(int index)
        {
            if (_internedStrings == null || (uint)index >= (uint)_internedStrings.Count)
            {
                throw new AcBinaryDeserializationException($"Invalid interned string index '{index}'.", _position, null, null);
            }

            return _internedStrings[index];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string GetPropertyName(int index)
        {
            if (_propertyNames == null || (uint)index >= (uint)_propertyNames.Count)
            {
                throw new AcBinaryDeserializationException($"Invalid property metadata index '{index}'.", _position, null, null);
            }

            return _propertyNames[index];
        }

        /// <summary>
        /// Ids of zero or below are ignored, and registering an id again replaces the earlier
        /// instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RegisterObject(int refId, object instance)
        {
            if (refId <= 0) return;

            _objectReferences ??= new Dictionary<int, object>(16);
            _objectReferences[refId] = instance;
        }

        /// <summary>
        /// Ids of zero or below stand for no object and give null. A positive id must have been
        /// registered earlier in the stream.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public object? GetReferencedObject(int refId)
        {
            if (refId <= 0) return null;

            if (_objectReferences == null || !_objectReferences.TryGetValue(refId, out var instance))
            {
                throw new AcBinaryDeserializationException($"Unknown object reference id '{refId}'.", _position, null, null);
            }

            return instance;
        }

        /// <summary>
        /// Written as position &gt; length - needed so the check itself can't overflow when needed
        /// is large.
        /// </summary>
        private void EnsureAvailable(int length)
        {
            if (_position > _buffer.Length - length)
            {
                throw new AcBinaryDeserializationException("Unexpected end of binary payload.", _position, null, null);
            }
        }

        /// <summary>
        /// Header strings always carry a length prefix and use the same decoding and cache as body
        /// strings.
        /// </summary>
        private string ReadHeaderString()
        {
            var length = (int)ReadVarUInt();
            return ReadStringUtf8(length);
        }
    }

    #endregion

    #region Type Metadata

    /// <summary>
    /// Per-type property map and constructor, built once by GetTypeMetadata. It includes only
    /// public instance properties, inherited ones too, that have a public getter and setter, no
    /// index parameters and no JSON ignore attribute.
    /// </summary>
    internal sealed class BinaryDeserializeTypeMetadata
    {
        private readonly FrozenDictionary<string, BinaryPropertySetterInfo> _properties;

        public BinaryPropertySetterInfo[] PropertiesArray { get; }
        public Func<object>? CompiledConstructor { get; }

        public BinaryDeserializeTypeMetadata(Type type)
        {
            PropertiesArray = type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 &&
                            p.GetMethod is { IsPublic: true } &&
                            p.SetMethod is { IsPublic: true } &&
                            !JsonUtilities.HasJsonIgnoreAttribute(p))
                .Select(p => new BinaryPropertySetterInfo(p))
                .ToArray();

            // Frozen with ordinal comparison, so name lookups are exact and case-sensitive.
            _properties = PropertiesArray.Length == 0
                ? FrozenDictionary<string, BinaryPropertySetterInfo>.Empty
                : PropertiesArray.ToFrozenDictionary(p => p.Name, p => p, StringComparer.Ordinal);

            CompiledConstructor = TryCreateConstructor(type);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool TryGetProperty(string name, out BinaryPropertySetterInfo? propertyInfo) => _properties.TryGetValue(name, out propertyInfo);

        /// <summary>
        /// Abstract types and types without a public parameterless constructor get null, which
        /// leaves CreateInstance to fall back to Activator.
        /// </summary>
        private static Func<object>? TryCreateConstructor(Type type)
        {
            if (type.IsAbstract) return null;

            var constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
            if (constructor == null) return null;

            var newExpression = Expression.New(constructor);
            var boxed = Expression.Convert(newExpression, typeof(object));
            return Expression.Lambda<Func<object>>(boxed).Compile();
        }
    }

    /// <summary>
    /// Cached accessors and shape facts for one property, or for the synthetic list built by
    /// PopulateListMerge.
    /// </summary>
    internal sealed class BinaryPropertySetterInfo
    {
        /// <summary>
        /// Defaults for the synthetic form: reading gives null and writing does nothing.
        /// </summary>
        private static readonly Func<object, object?> NullGetter = _ => null;
        private static readonly Action<object, object?> NullSetter = (_, _) => { };

        private readonly Func<object, object?> _getter;
        private readonly Action<object, object?> _setter;

        public string Name { get; }
        public Type PropertyType { get; }
        public bool IsComplexType { get; }
        public bool IsCollection { get; }
        public Type? ElementType { get; }
        public bool IsIIdCollection { get; }
        public Type? ElementIdType { get; }
        public Func<object, object?>? ElementIdGetter { get; }

        /// <summary>
        /// Reflection-based form. Any IEnumerable except string counts as a collection, so
        /// dictionaries do too. When the element type has ID info, its public Id property, if
        /// present, is compiled into ElementIdGetter.
        /// </summary>
        public BinaryPropertySetterInfo(PropertyInfo property)
        {
            Name = property.Name;
            PropertyType = property.PropertyType;
            IsCollection = IsCollectionType(PropertyType);

            var propertyType = PropertyType;
            ElementType = IsCollection ? JsonUtilities.GetCollectionElementType(in propertyType) : null;

            if (ElementType != null)
            {
                var elementType = ElementType;
                var idInfo = JsonUtilities.GetIdInfo(in elementType);
                IsIIdCollection = idInfo.IsId;
                ElementIdType = idInfo.IdType;

                if (IsIIdCollection)
                {
                    var idProperty = ElementType.GetProperty("Id", BindingFlags.Instance | BindingFlags.Public);
                    if (idProperty != null)
                    {
                        ElementIdGetter = CreateCompiledGetter(ElementType, idProperty);
                    }
                }
            }

            // Nullable types are unwrapped first, so int? is simple while a class or an unlisted
            // struct is complex.
            IsComplexType = IsComplex(PropertyType);
            _getter = CreateGetter(property);
            _setter = CreateSetter(property);
        }

        /// <summary>
        /// Synthetic form. IsIIdCollection is true only when both an ID getter and an ID type are
        /// given, and complexity is judged from the element type when there is one.
        /// </summary>
        public BinaryPropertySetterInfo(string name, Type propertyType, bool isCollection, Type? elementType, Type? elementIdType, Func<object, object?>? elementIdGetter, Func<object, object?>? getter = null, Action<object, object?>? setter = null)
        {
            Name = name;
            PropertyType = propertyType;
            IsCollection = isCollection;
            ElementType = elementType;
            ElementIdType = elementIdType;
            ElementIdGetter = elementIdGetter;
            IsIIdCollection = elementIdGetter != null && elementIdType != null;
            IsComplexType = elementType != null ? IsComplex(elementType) : IsComplex(propertyType);
            _getter = getter ?? NullGetter;
            _setter = setter ?? NullSetter;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public object? GetValue(object target) => _getter(target);

        /// <summary>
        /// On a cast failure, builds a message with the property, target and value types and a
        /// short value description. It then rethrows InvalidCastException so PopulateObject's
        /// handler can add the stream position and context.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetValue(object target, object? value)
        {
            try
            {
                _setter(target, value);
            }
            catch (InvalidCastException ex)
            {
                var valueTypeName = value?.GetType().FullName ?? "null";
                var propertyTypeName = PropertyType.FullName;
                var targetTypeName = target.GetType().FullName;
                var underlyingType = Nullable.GetUnderlyingType(PropertyType);

                var valueDescription = value switch
                {
                    null => "null",
                    int intValue => $"int:{intValue}",
                    long longValue => $"long:{longValue}",
                    DateTime dateTimeValue => $"DateTime:{dateTimeValue:O}",
                    string stringValue => "string:'" + stringValue + "'",
                    _ => $"{value.GetType().Name}:{value}"
                };

                throw new InvalidCastException(
                    $"Cannot set property '{Name}' on type '{targetTypeName}' - " +
                    $"PropertyType: '{propertyTypeName}', ValueType: '{valueTypeName}', Value: {valueDescription}, " +
                    $"IsNullable: {underlyingType != null}, UnderlyingType: {underlyingType?.FullName ?? "N/A"}, " +
                    $"IsValueType: {PropertyType.IsValueType}, IsCollection: {IsCollection}, IsComplexType: {IsComplexType}",
                    ex);
            }
        }

        private static bool IsCollectionType(Type type)
        {
            if (type == JsonUtilities.StringType) return false;
            if (type.IsArray) return true;

            return typeof(IEnumerable).IsAssignableFrom(type);
        }

        /// <summary>
        /// Unwraps Nullable before deferring to AcBinaryDeserializer.IsComplexType.
        /// </summary>
        private static bool IsComplex(Type type)
        {
            var underlyingType = Nullable.GetUnderlyingType(type) ?? type;
            return AcBinaryDeserializer.IsComplexType(underlyingType);
        }

        /// <summary>
        /// Compiles target =&gt; (object)((DeclaringType)target).Property.
        /// </summary>
        private static Func<object, object?> CreateGetter(PropertyInfo property)
        {
            var targetParam = Expression.Parameter(typeof(object), "target");
            var typedTarget = Expression.Convert(targetParam, property.DeclaringType!);
            var propertyAccess = Expression.Property(typedTarget, property);
            var boxed = Expression.Convert(propertyAccess, typeof(object));
            return Expression.Lambda<Func<object, object?>>(boxed, targetParam).Compile();
        }

        /// <summary>
        /// Compiles an assignment from a boxed value to the property. For a struct declaring type,
        /// Unbox yields a reference into the box, so the boxed target itself is changed.
        /// </summary>
        private static Action<object, object?> CreateSetter(PropertyInfo property)
        {
            var targetParam = Expression.Parameter(typeof(object), "target");
            var valueParam = Expression.Parameter(typeof(object), "value");
            var declaringType = property.DeclaringType!;
            var typedTarget = declaringType.IsValueType
                ? Expression.Unbox(targetParam, declaringType)
                : Expression.Convert(targetParam, declaringType);
            var propertyAccess = Expression.Property(typedTarget, property);

            Expression convertedValue;
            var propertyType = property.PropertyType;
            var underlyingType = Nullable.GetUnderlyingType(propertyType);

            // Nullable properties unbox to the underlying type and then wrap it, so a boxed int
            // fits an int? property but a boxed long does not.
            if (underlyingType != null)
            {
                var unboxed = Expression.Unbox(valueParam, underlyingType);
                convertedValue = Expression.Convert(unboxed, propertyType);
            }
            else if (propertyType.IsValueType)
            {
                // Unboxing needs the exact type, which is why numeric reads are converted to the
                // property's type before the setter runs.
                convertedValue = Expression.Unbox(valueParam, propertyType);
            }
            else
            {
                // Reference types use an as-cast, so a value of an unrelated type is stored as
                // null instead of throwing.
                convertedValue = Expression.TypeAs(valueParam, propertyType);
            }

            var assign = Expression.Assign(propertyAccess, convertedValue);
            return Expression.Lambda<Action<object, object?>>(assign, targetParam, valueParam).Compile();
        }
    }

    #endregion

    /// <summary>
    /// Signature of every entry in TypeReaders. The context is passed by ref so position changes
    /// reach the caller, and depth is passed on for nested reads.
    /// </summary>
    private delegate object? TypeReader(ref BinaryDeserializationContext context, Type targetType, int depth);
}
