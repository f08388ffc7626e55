/*
 * Turns an object graph into a compact JSON string by writing scalars directly and walking
 * objects, arrays and dictionaries recursively through a Utf8JsonWriter. Serialize returns null
 * and scalar roots as finished strings. For anything else it rents a pooled context, optionally
 * runs ScanReferences to find objects reached more than once, and then runs WriteValue, which
 * gives such objects a "$id" on their first write and a "$ref" stub afterwards. Properties are
 * read through per-type metadata holding compiled getters, built once by reflection and cached.
 * The context holds the writer, its buffer and the identity-keyed maps that both passes share, so
 * the scan must finish before writing starts and the result must be read before the context goes
 * back to the pool.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Buffers;
using TaldeLix.Core.Helpers;

namespace TaldeLix.Core.Serializers.Jsons;

/// <summary>
/// JSON serialization with native System.Text.Json implementation.
/// Features:
/// - $id/$ref circular reference handling
/// - Compiled property accessors (no reflection in hot path)
/// </summary>
public static class AcJsonSerializer
{
    // Type-level metadata cache
    private static readonly ConcurrentDictionary<Type, TypeMetadata> TypeMetadataCache = new();
    
    // Pre-encoded property names
    private static readonly JsonEncodedText IdPropertyEncoded = JsonEncodedText.Encode("$id", null);
    /// <summary>
    /// Like the $id name above, this is encoded once, so each reference stub skips escaping the
    /// property name.
    /// </summary>
    private static readonly JsonEncodedText RefPropertyEncoded = JsonEncodedText.Encode("$ref", null);

    /// <summary>
    /// Serialize to JSON string with the default options.
    /// Uses two-pass serialization: scan for multi-referenced objects, then serialize with references.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static string Serialize<T>(T? value) => Serialize(value, AcJsonSerializerOptions.Default);

    /// <summary>
    /// Serialize with options
    /// </summary>
    public static string Serialize<T>(T? value, in AcJsonSerializerOptions options)
    {
        // A null root becomes the JSON literal null without renting a context.
        if (value is null)
            return "null";
        
        // The runtime type, not T, drives everything below, so a value declared as a base class or
        // object is written with the properties of its actual type.
        var type = value.GetType();
        
        // Fast path for primitives
        if (TrySerializePrimitiveRuntime(value, type, out var primitiveResult))
            return primitiveResult;
        
        // Only roots that are not scalars reach this point; they need the writer, the buffer and
        // the reference maps held by a context.
        var context = SerializationContextPool.Get(options);
        try
        {
            // First pass: count references if reference handling is enabled
            if (options.UseReferenceHandling)
                ScanReferences(value, context, 0);
            
            // Second pass: serialize
            WriteValue(value, context, 0);
            
            // The string is built before the finally block runs, which matters because Return
            // calls Clear and that empties the buffer the result is read from.
            return context.GetResult();
        }
        finally
        {
            SerializationContextPool.Return(context);
        }
    }

    /// <summary>
    /// Produces finished JSON text for a scalar root, or returns false so the value goes to the
    /// context-based writers. An enum reports its underlying type's code, so an int-backed enum is
    /// handled by the Int32 case and written as its number.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool TrySerializePrimitiveRuntime(object value, in Type type, out string json)
    {
        var underlyingType = Nullable.GetUnderlyingType(type) ?? type;
        var typeCode = Type.GetTypeCode(underlyingType);
        
        switch (typeCode)
        {
            case TypeCode.String:
                json = SerializeString((string)value);
                return true;
                
            case TypeCode.Int32:
                json = ((int)value).ToString(CultureInfo.InvariantCulture);
                return true;
                
            case TypeCode.Int64:
                json = ((long)value).ToString(CultureInfo.InvariantCulture);
                return true;
                
            case TypeCode.Boolean:
                json = (bool)value ? "true" : "false";
                return true;
                
            case TypeCode.Double:
                var d = (double)value;
                // JSON has no NaN or infinity literals, so those become null. G17 keeps enough
                // digits to round-trip a double, for example 0.1 becomes 0.10000000000000001.
                json = (double.IsNaN(d) || double.IsInfinity(d)) ? "null" : d.ToString("G17", CultureInfo.InvariantCulture);
                return true;
                
            case TypeCode.Decimal:
                json = ((decimal)value).ToString(CultureInfo.InvariantCulture);
                return true;
                
            case TypeCode.Single:
                var f = (float)value;
                // G9 is the round-trip precision for float, for example 0.1f becomes 0.100000001.
                json = (float.IsNaN(f) || float.IsInfinity(f)) ? "null" : f.ToString("G9", CultureInfo.InvariantCulture);
                return true;
                
            case TypeCode.DateTime:
                // The round-trip "O" format gives an ISO 8601 text with fractional seconds, quoted
                // here as a JSON string.
                json = "\"" + ((DateTime)value).ToString("O", CultureInfo.InvariantCulture) + "\"";
                return true;
                
            case TypeCode.Byte:
                json = ((byte)value).ToString(CultureInfo.InvariantCulture);
                return true;
                
            case TypeCode.Int16:
                json = ((short)value).ToString(CultureInfo.InvariantCulture);
                return true;
                
            case TypeCode.UInt16:
                json = ((ushort)value).ToString(CultureInfo.InvariantCulture);
                return true;
                
            case TypeCode.UInt32:
                json = ((uint)value).ToString(CultureInfo.InvariantCulture);
                return true;
                
            case TypeCode.UInt64:
                json = ((ulong)value).ToString(CultureInfo.InvariantCulture);
                return true;
                
            case TypeCode.SByte:
                json = ((sbyte)value).ToString(CultureInfo.InvariantCulture);
                return true;
                
            case TypeCode.Char:
                // A char becomes a one-character JSON string and is escaped like any other string,
                // so a quote character comes out as "\"".
                json = SerializeString(value.ToString()!);
                return true;
                
            default:
                // Special types
                if (underlyingType == JsonUtilities.GuidType)
                {
                    // "D" is the hyphenated 36-character form.
                    json = "\"" + ((Guid)value).ToString("D") + "\"";
                    return true;
                }
                if (underlyingType == JsonUtilities.DateTimeOffsetType)
                {
                    json = "\"" + ((DateTimeOffset)value).ToString("O", CultureInfo.InvariantCulture) + "\"";
                    return true;
                }
                if (underlyingType == JsonUtilities.TimeSpanType)
                {
                    // The invariant "c" format, for example one day and two hours becomes
                    // "1.02:00:00".
                    json = "\"" + ((TimeSpan)value).ToString("c", CultureInfo.InvariantCulture) + "\"";
                    return true;
                }
                if (underlyingType.IsEnum)
                {
                    json = Convert.ToInt32(value).ToString(CultureInfo.InvariantCulture);
                    return true;
                }
                // When false is returned, Serialize ignores json and goes on to the pooled writer
                // path.
                json = "";
                return false;
        }
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static string SerializeString(string value)
    {
        // Strings with nothing to escape are simply wrapped in quotes. Other strings go through a
        // builder sized with eight spare characters for the quotes and a few escapes; it grows if
        // more are needed.
        if (!JsonUtilities.NeedsEscaping(value))
            return "\"" + value + "\"";
        
        var sb = new StringBuilder(value.Length + 8);
        sb.Append('"');
        JsonUtilities.WriteEscapedString(sb, value);
        sb.Append('"');
        return sb.ToString();
    }

    /// <summary>
    /// First pass: enumerate the object graph without writing anything.
    /// We count occurrences of every reference type object, so during write
    /// we can decide whether an object needs an $id (if multi-referenced)
    /// and can detect circular references efficiently.
    /// </summary>
    private static void ScanReferences(object? value, SerializationContext context, int depth)
    {
        // The scan stops at the same depth limit that the write pass uses, so objects that lie
        // only beyond MaxDepth are never counted and never get an $id.
        if (value == null || depth > context.MaxDepth)
            return;
            
        var type = value.GetType();
        // Values that IsPrimitiveOrStringFast accepts are neither tracked nor descended into.
        if (JsonUtilities.IsPrimitiveOrStringFast(type))
            return;
        
        // TrackForScanning returns false when we've already seen this object,
        // in which case we skip descending again (important for perf on large graphs).
        if (!context.TrackForScanning(value))
            return;
        
        // Collections - enumerate elements
        if (value is IEnumerable enumerable && type != JsonUtilities.StringType)
        {
            // The collection itself was tracked above. For a dictionary, each enumerated item is a
            // boxed entry whose public properties are scanned like any object's, which reaches its
            // keys and values.
            foreach (var item in enumerable)
            {
                if (item != null)
                    ScanReferences(item, context, depth + 1);
            }
            return;
        }
        
        // Objekt - scan properties via cached metadata
        var metadata = GetTypeMetadata(type);
        // Values are read through the same compiled getters that WriteObject uses, so both passes
        // see the same graph.
        foreach (var prop in metadata.Properties)
        {
            var propValue = prop.GetValue(value);
            if (propValue != null)
                ScanReferences(propValue, context, depth + 1);
        }
    }
    
    /// <summary>
    /// Second pass: serialize the value into the buffer
    /// </summary>
    private static void WriteValue(object? value, SerializationContext context, int depth)
    {
        if (value == null)
        {
            context.Writer.WriteNullValue();
            return;
        }
        
        var type = value.GetType();
        
        // Fast path: primitives, no depth check needed
        if (TryWritePrimitive(value, type, context.Writer))
            return;
        
        // Complex types - check depth
        if (depth > context.MaxDepth)
        {
            // Only complex values past MaxDepth are cut off; scalars return above whatever the
            // depth. The property name is already written, so the slot holds null instead of
            // vanishing. With ShallowCopy (MaxDepth 0), a root object at depth 0 is written, while
            // a nested object property at depth 1 becomes null.
            context.Writer.WriteNullValue();
            return;
        }
        
        // Collections/Dictionaries
        if (value is IDictionary dict)
        {
            // This check must come before the IEnumerable one, because an IDictionary is also
            // enumerable and would otherwise be written as an array of entries.
            WriteDictionary(dict, context, depth);
            return;
        }
        
        // Strings are enumerable too, but the scalar path above has already written them.
        if (value is IEnumerable enumerable && type != JsonUtilities.StringType)
        {
            WriteArray(enumerable, context, depth);
            return;
        }
        
        // Objekt serialize
        WriteObject(value, type, context, depth);
    }
    
    /// <summary>
    /// Writes one object, either as a {"$ref":id} stub when reference handling is on and the object
    /// was already written, or in full with an optional $id first. Null properties and properties
    /// that hold their type's default value are left out entirely, so an int holding 0 or a bool
    /// holding false does not appear.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void WriteObject(object value, in Type type, SerializationContext context, int depth)
    {
        var writer = context.Writer;
        
        // Reference handling
        if (context.UseReferenceHandling)
        {
            // Already written? Write $ref
            if (context.TryGetExistingRef(value, out string refId))
            {
                // The stub carries only the id of the earlier full write, and nothing is descended
                // into.
                writer.WriteStartObject();
                writer.WriteString(RefPropertyEncoded, refId);
                writer.WriteEndObject();
                return;
            }
        }
        
        writer.WriteStartObject();
        
        // Write id if needed
        if (context.UseReferenceHandling && context.ShouldWriteId(value, out string id))
        {
            writer.WriteString(IdPropertyEncoded, id);
            // The object is recorded as written before its properties are recursed into. A cycle
            // that leads back to it therefore meets TryGetExistingRef and emits a stub instead of
            // recursing until the depth limit. For A→B→A, A gets "$id":"1" and B's back-pointer
            // becomes {"$ref":"1"}.
            context.MarkAsWritten(value, id);
        }
        
        // Get cached metadata
        var metadata = GetTypeMetadata(type);
        var properties = metadata.Properties;
        var propCount = properties.Length;
        var nextDepth = depth + 1;
        
        for (int i = 0; i < propCount; i++)
        {
            ref readonly var prop = ref properties[i];
            var propValue = prop.GetValue(value);
            
            // Null-valued properties are skipped outright, so null is never written for a property
            // here.
            if (propValue == null)
                continue;
            
            // Default value skip
            if (IsDefaultValueFast(propValue, prop.PropertyTypeCode, prop.PropertyType))
                continue;
            
            // The name is written only after both skips, so an omitted property leaves no name
            // behind.
            writer.WritePropertyName(prop.JsonNameEncoded);
            WriteValue(propValue, context, nextDepth);
        }
        writer.WriteEndObject();
    }
    
    /// <summary>
    /// Elements go through WriteValue one by one, and null elements become null. Arrays carry no
    /// $id, so a collection reached twice is written in full at each occurrence.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void WriteArray(IEnumerable enumerable, SerializationContext context, int depth)
    {
        var writer = context.Writer;
        writer.WriteStartArray();
        var nextDepth = depth + 1;
        
        foreach (var item in enumerable)
        {
            WriteValue(item, context, nextDepth);
        }
        
        writer.WriteEndArray();
    }
    
    /// <summary>
    /// Keys become property names through ToString, so the key 5 gives "5" and a null key gives "".
    /// Unlike object properties, entry values are not filtered for defaults, and null values are
    /// written as null.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void WriteDictionary(IDictionary dictionary, SerializationContext context, int depth)
    {
        var writer = context.Writer;
        writer.WriteStartObject();
        var nextDepth = depth + 1;
        
        foreach (DictionaryEntry entry in dictionary)
        {
            writer.WritePropertyName(entry.Key?.ToString() ?? "");
            WriteValue(entry.Value, context, nextDepth);
        }
        
        writer.WriteEndObject();
    }

    /// <summary>
    /// Fast primitive write: dispatch on TypeCode to avoid repeated is-checks for common scalars.
    /// Falls through to special cases (Guid, DateTimeOffset, TimeSpan, enums) when TypeCode is Object.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool TryWritePrimitive(object value, in Type type, Utf8JsonWriter writer)
    {
        var underlyingType = Nullable.GetUnderlyingType(type) ?? type;
        
        switch (Type.GetTypeCode(underlyingType))
        {
            case TypeCode.String:
                writer.WriteStringValue((string)value);
                return true;
                
            case TypeCode.Int32:
                writer.WriteNumberValue((int)value);
                return true;
                
            case TypeCode.Int64:
                writer.WriteNumberValue((long)value);
                return true;
                
            case TypeCode.Boolean:
                writer.WriteBooleanValue((bool)value);
                return true;
                
            case TypeCode.Double:
                var d = (double)value;
                if (double.IsNaN(d) || double.IsInfinity(d))
                    writer.WriteNullValue();
                else
                    writer.WriteNumberValue(d);
                return true;
                
            case TypeCode.Decimal:
                writer.WriteNumberValue((decimal)value);
                return true;
                
            case TypeCode.Single:
                var f = (float)value;
                if (float.IsNaN(f) || float.IsInfinity(f))
                    writer.WriteNullValue();
                else
                    writer.WriteNumberValue(f);
                return true;
                
            case TypeCode.DateTime:
                writer.WriteStringValue((DateTime)value);
                return true;
                
            case TypeCode.Byte:
                writer.WriteNumberValue((byte)value);
                return true;
                
            case TypeCode.Int16:
                writer.WriteNumberValue((short)value);
                return true;
                
            case TypeCode.UInt16:
                writer.WriteNumberValue((ushort)value);
                return true;
                
            case TypeCode.UInt32:
                writer.WriteNumberValue((uint)value);
                return true;
                
            case TypeCode.UInt64:
                writer.WriteNumberValue((ulong)value);
                return true;
                
            case TypeCode.SByte:
                writer.WriteNumberValue((sbyte)value);
                return true;
                
            case TypeCode.Char:
                writer.WriteStringValue(value.ToString()!);
                return true;
                
            default:
                // Special types (Guid, DateTimeOffset, TimeSpan, enum)
                if (underlyingType == JsonUtilities.GuidType)
                {
                    writer.WriteStringValue((Guid)value);
                    return true;
                }
                if (underlyingType == JsonUtilities.DateTimeOffsetType)
                {
                    writer.WriteStringValue((DateTimeOffset)value);
                    return true;
                }
                if (underlyingType == JsonUtilities.TimeSpanType)
                {
                    writer.WriteStringValue(((TimeSpan)value).ToString("c", CultureInfo.InvariantCulture));
                    return true;
                }
                if (underlyingType.IsEnum)
                {
                    writer.WriteNumberValue(Convert.ToInt32(value));
                    return true;
                }
                return false;
        }
    }
    
    /// <summary>
    /// Fast default value check using TypeCode
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool IsDefaultValueFast(object value, TypeCode typeCode, in Type propertyType)
    {
        switch (typeCode)
        {
            case TypeCode.Int32: return (int)value == 0;
            case TypeCode.Int64: return (long)value == 0L;
            case TypeCode.Double: return (double)value == 0.0;
            case TypeCode.Decimal: return (decimal)value == 0m;
            case TypeCode.Single: return (float)value == 0f;
            case TypeCode.Byte: return (byte)value == 0;
            case TypeCode.Int16: return (short)value == 0;
            case TypeCode.UInt16: return (ushort)value == 0;
            case TypeCode.UInt32: return (uint)value == 0u;
            case TypeCode.UInt64: return (ulong)value == 0UL;
            case TypeCode.SByte: return (sbyte)value == 0;
            case TypeCode.Boolean: return (bool)value == false;
            case TypeCode.String: return string.IsNullOrEmpty((string)value);
            default:
                if (propertyType.IsEnum) return Convert.ToInt32(value) == 0;
                // An all-zero Guid counts as the default and is omitted.
                if (propertyType == JsonUtilities.GuidType) return (Guid)value == Guid.Empty;
                return false;
        }
    }

    #region Type Metadata Cache (Reflection-free after first use)
    
    /// <summary>
    /// Get cached type metadata (properties as compiled delegates)
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static TypeMetadata GetTypeMetadata(in Type type)
    {
        // Under concurrent first use the factory may run more than once for a type, but only one
        // result is stored. Later calls for that type reuse the stored result with no reflection.
        return TypeMetadataCache.GetOrAdd(type, static t => new TypeMetadata(t));
    }
    
    /// <summary>
    /// Type metadata containing compiled property accessors
    /// </summary>
    private sealed class TypeMetadata
    {
        public PropertyAccessor[] Properties { get; }
        
        public TypeMetadata(Type type)
        {
            // Keeps public instance properties that can be read, are not indexers and are not
            // marked ignored by HasJsonIgnoreAttribute. They are kept in the order GetProperties
            // returns them, which is also the order they are written in.
            Properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && !JsonUtilities.HasJsonIgnoreAttribute(p))
                .Select(p => new PropertyAccessor(p))
                .ToArray();
        }
    }
    
    /// <summary>
    /// Compiled property accessor - no reflection during serialization
    /// </summary>
    private sealed class PropertyAccessor
    {
        public readonly string JsonName;
        public readonly JsonEncodedText JsonNameEncoded;
        public readonly Type PropertyType;
        public readonly TypeCode PropertyTypeCode;
        private readonly Func<object, object?> _getter;
        
        public PropertyAccessor(PropertyInfo prop)
        {
            JsonName = prop.Name;
            JsonNameEncoded = JsonEncodedText.Encode(prop.Name, null);
            // Nullable is unwrapped, so an int? property records typeof(int) and TypeCode.Int32
            // for the default check.
            PropertyType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
            PropertyTypeCode = Type.GetTypeCode(PropertyType);
            // For an inherited property DeclaringType is the base class, and the cast inside the
            // getter accepts derived instances.
            _getter = CreateCompiledGetter(prop.DeclaringType!, prop);
        }
        
        /// <summary>
        /// Builds obj =&gt; (object)((DeclaringType)obj).Property and compiles it once per
        /// property. The outer Convert boxes value-typed results, so callers always receive an
        /// object or null.
        /// </summary>
        private static Func<object, object?> CreateCompiledGetter(Type declaringType, PropertyInfo prop)
        {
            var objParam = Expression.Parameter(typeof(object), "obj");
            var typedParam = Expression.Convert(objParam, declaringType);
            var propAccess = Expression.Property(typedParam, prop);
            var convert = Expression.Convert(propAccess, typeof(object));
            var lambda = Expression.Lambda<Func<object, object?>>(convert, objParam);
            return lambda.Compile();
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public object? GetValue(object obj) => _getter(obj);
    }
    
    #endregion
    
    #region Serialization Context Pooling
    
    /// <summary>
    /// Shared pool for serialization contexts - reused across calls
    /// </summary>
    private static class SerializationContextPool
    {
        /// <summary>
        /// At most 16 idle contexts are kept; a context returned while the queue already holds that
        /// many is simply dropped.
        /// </summary>
        private const int MaxPoolSize = 16;
        private static readonly ConcurrentQueue<SerializationContext> Pool = new();
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static SerializationContext Get(in AcJsonSerializerOptions options)
        {
            // A reused context was cleared on return but still holds the previous call's options,
            // so Reset applies the new ones.
            if (Pool.TryDequeue(out var context))
            {
                context.Reset(options);
                return context;
            }
            return new SerializationContext(options);
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Return(SerializationContext context)
        {
            if (Pool.Count < MaxPoolSize)
            {
                context.Clear();
                Pool.Enqueue(context);
            }
        }
    }
    
    /// <summary>
    /// Reusable serialization context - rented and returned to the pool
    /// </summary>
    private sealed class SerializationContext : IDisposable
    {
        private static readonly JsonWriterOptions WriterOptions = new()
        {
            Indented = false,
            SkipValidation = true  // Faster - caller guarantees well-formed output
        };
        
        private readonly ArrayBufferWriter<byte> _buffer;
        
        public Utf8JsonWriter Writer { get; private set; }
        public bool UseReferenceHandling { get; private set; }
        /// <summary>
        /// A byte, so the limit ranges from 0 to 255.
        /// </summary>
        public byte MaxDepth { get; private set; }
        
        // Hot-path dictionaries are kept nullable so ShallowCopy-style calls
        // (where UseReferenceHandling is false) skip the allocation entirely.
        private Dictionary<object, int>? _scanOccurrences;
        /// <summary>
        /// Maps each object already written in full to its $id, so later encounters can emit a
        /// $ref.
        /// </summary>
        private Dictionary<object, string>? _writtenRefs;
        /// <summary>
        /// Objects seen more than once during the scan; only these ever receive an $id.
        /// </summary>
        private HashSet<object>? _multiReferenced;
        private int _nextId;
        
        public SerializationContext(in AcJsonSerializerOptions options)
        {
            // The 4096-byte buffer is an initial size and grows as needed; it survives pooling, so
            // later calls reuse its capacity.
            _buffer = new ArrayBufferWriter<byte>(4096);
            Writer = new Utf8JsonWriter(_buffer, WriterOptions);
            Reset(options);
        }
        
        /// <summary>
        /// Applies the per-call options and restarts id numbering. Maps allocated on earlier uses
        /// are kept and only created here when missing.
        /// </summary>
        public void Reset(in AcJsonSerializerOptions options)
        {
            UseReferenceHandling = options.UseReferenceHandling;
            MaxDepth = options.MaxDepth;
            _nextId = 1;
            
            if (UseReferenceHandling)
            {
                // Reuse dictionaries if possible
                _scanOccurrences ??= new Dictionary<object, int>(64, ReferenceEqualityComparer.Instance);
                _writtenRefs ??= new Dictionary<object, string>(32, ReferenceEqualityComparer.Instance);
                _multiReferenced ??= new HashSet<object>(32, ReferenceEqualityComparer.Instance);
            }
        }
        
        public void Clear()
        {
            // Resets the writer onto the same buffer and empties the buffer, so the next call
            // starts writing at offset zero.
            Writer.Reset();
            _buffer.Clear();
            
            // Emptying the maps keeps identities from one call from leaking into the $id decisions
            // of the next.
            _scanOccurrences?.Clear();
            _writtenRefs?.Clear();
            _multiReferenced?.Clear();
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool TrackForScanning(object obj)
        {
            // The maps are null only when this context has never had reference handling on; then
            // every object counts as new.
            if (_scanOccurrences == null) return true;
            
            // A single hash lookup both tests for the object and inserts a zero slot, which count
            // then points into.
            ref int count = ref System.Runtime.InteropServices.CollectionsMarshal
                .GetValueRefOrAddDefault(_scanOccurrences, obj, out bool exists);
            if (exists)
            {
                count++;
                // Multiple references detected - circular reference sign
                _multiReferenced!.Add(obj);
                // A second sighting marks the object as shared and stops descent. Its subgraph was
                // already scanned on the first sighting, and in a cycle A→B→A this is where the
                // walk ends.
                return false;
            }
            count = 1;
            return true;
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool ShouldWriteId(object obj, out string id)
        {
            // An id is issued only for a shared object that has not been written yet; objects
            // reached once get no $id.
            if (_multiReferenced != null && 
                _multiReferenced.Contains(obj) &&
                !_writtenRefs!.ContainsKey(obj))
            {
                // Ids are consecutive decimal strings in write order: "1", "2", and so on.
                id = (_nextId++).ToString();
                return true;
            }
            id = "";
            return false;
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void MarkAsWritten(object obj, string id) => _writtenRefs![obj] = id;
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool TryGetExistingRef(object obj, out string refId)
        {
            // With no maps there is no reference tracking, so nothing counts as already written.
            if (_writtenRefs != null) return _writtenRefs.TryGetValue(obj, out refId!);
            refId = "";
            return false;
        }
        
        public string GetResult()
        {
            // Flush moves pending bytes from the writer into the buffer; without it the result
            // would miss the tail of the JSON.
            Writer.Flush();
            return Encoding.UTF8.GetString(_buffer.WrittenSpan);
        }

        public void Dispose()
        {
            Writer.Dispose();
        }
    }
    
    #endregion
}

/// <summary>
/// Compares by object identity, with RuntimeHelpers.GetHashCode used for hashing. Types that
/// override Equals or GetHashCode therefore cannot merge two distinct objects into one $id, and
/// each instance is counted separately.
/// </summary>
internal sealed class ReferenceEqualityComparer : IEqualityComparer<object>
{
    public static readonly ReferenceEqualityComparer Instance = new();
    public bool Equals(object? x, object? y) => ReferenceEquals(x, y);
    public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
}
