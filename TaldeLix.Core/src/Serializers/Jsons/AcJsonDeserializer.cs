/*
 * Turns JSON text or UTF-8 bytes into .NET objects, or writes JSON into an existing object, using
 * per-type metadata with compiled constructors, getters and setters. Without reference handling, a
 * Utf8JsonReader is pulled token by token through ReadValueFromReader and its object, array and
 * dictionary readers. With reference handling, the input is parsed into a JsonDocument and walked
 * through ReadValue. A pooled DeserializationContext then records $id objects, plus the properties
 * whose $ref pointed ahead; ResolveReferences fills those once the whole tree exists. Populate
 * merges rather than replaces: existing nested objects are filled in place, and collections whose
 * elements carry an Id are merged by that Id. The public entry points wrap JSON parse errors and
 * format, cast and overflow errors in AcJsonDeserializationException naming the target type.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Frozen;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using TaldeLix.Core.Helpers;
using static TaldeLix.Core.Helpers.JsonUtilities;

namespace TaldeLix.Core.Serializers.Jsons;

/// <summary>
/// High-performance JSON deserializer (replacement for Newtonsoft.Json's JsonTextReader + JsonSerializer for deserialization).
/// 
/// ARCHITECTURE:
/// 1. Pull-based parsing via System.Text.Json Utf8JsonReader when reference handling is off
/// 2. Compiled (expression tree) property setters/getters cached per type
/// 3. Pre-compiled factory functions for object creation
/// 4. UTF-8 property name matching to avoid string allocations
/// 5. Pooled DeserializationContext (reference handling state)
/// 
/// REFERENCE HANDLING ($id / $ref):
/// - JSON → JsonDocument, accessed via JsonElement
/// - Property lookup → FrozenDictionary with compiled setters
/// - Reference resolution → Dictionary-based ID tracking with deferred resolution
/// </summary>
public static class AcJsonDeserializer
{
    #region Context Pooling

    /// <summary>
    /// Holds idle contexts for the reference-handling paths. A context may be handed back only
    /// after its call has finished, because Return clears its id map and its pending-reference list
    /// for the next user.
    /// </summary>
    private static class DeserializationContextPool
    {
        private const int MaxPoolSize = 16; // Small shared pool is enough

        private static readonly ConcurrentQueue<DeserializationContext> Pool = new();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static DeserializationContext Get(in AcJsonSerializerOptions options)
        {
            // A reused context still holds the empty collections left by Clear. Reset only
            // replaces the option-derived fields and turns merge mode off, so every caller starts
            // with no registered ids.
            if (Pool.TryDequeue(out var ctx))
            {
                ctx.Reset(in options);
                return ctx;
            }
            return new DeserializationContext(in options);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Return(DeserializationContext context)
        {
            // Once the pool holds MaxPoolSize contexts, a returned one is not enqueued and is left
            // to the garbage collector. Clear runs only on enqueued contexts, since a dropped one
            // is never read again.
            if (Pool.Count < MaxPoolSize)
            {
                context.Clear();
                Pool.Enqueue(context);
            }
        }
    }

    #endregion

    /// <summary>
    /// Type metadata cache (similar to Newtonsoft's JsonContract)
    /// </summary>
    private static readonly ConcurrentDictionary<Type, DeserializeTypeMetadata> TypeMetadataCache = new();

    /// <summary>Cached "$ref" property name as UTF-8 bytes (avoids per-object UTF-16 → UTF-8 conversion).</summary>
    private static readonly byte[] RefPropertyUtf8 = "$ref"u8.ToArray();

    /// <summary>Cached "$id" property name as UTF-8 bytes.</summary>
    private static readonly byte[] IdPropertyUtf8 = "$id"u8.ToArray();

    #region Deserialization Type Metadata

    /// <summary>
    /// Cached type metadata for fast property lookup and object creation.
    /// </summary>
    private sealed class DeserializeTypeMetadata
    {
        /// <summary>ReadOnly property lookup for deserialization (frozen for performance).</summary>
        public FrozenDictionary<string, PropertySetterInfo> PropertySettersFrozen { get; }
        /// <summary>
        /// Same entries as the frozen map, kept as an array for the ordinal UTF-8 scan in
        /// TryGetPropertyUtf8.
        /// </summary>
        public PropertySetterInfo[] PropertiesArray { get; }
        /// <summary>
        /// Null when the type has no public parameterless constructor; the object readers then fall
        /// back to Activator.CreateInstance.
        /// </summary>
        public Func<object>? CompiledConstructor { get; }

        /// <summary>
        /// Runs once per type through GetTypeMetadata, so the reflection and expression compilation
        /// here are paid about once per type, not once per object.
        /// </summary>
        public DeserializeTypeMetadata(Type type)
        {
            // Compile a constructor factory (no reflection at call time)
            var ctor = type.GetConstructor(Type.EmptyTypes);
            // GetConstructor with Type.EmptyTypes finds only a public parameterless constructor.
            // Structs without a declared one, and classes that lack one, leave CompiledConstructor
            // null.
            if (ctor is not null)
            {
                var newExpr = Expression.New(type);
                var convertExpr = Expression.Convert(newExpr, typeof(object));
                // The compiled lambda boxes struct results through the object conversion, so every
                // caller receives an object reference.
                CompiledConstructor = Expression.Lambda<Func<object>>(convertExpr).Compile();
            }

            // Pre-cache all properties that can be set
            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            var propertyList = new List<PropertyInfo>(properties.Length);
            foreach (var prop in properties)
            {
                // A property must be both readable and writable. Merge mode reads the current
                // value before it writes.
                if (!prop.CanWrite || !prop.CanRead) continue;
                // Indexers cannot be set by name, and properties marked with JsonIgnore stay out
                // of both lookups.
                if (prop.GetIndexParameters().Length > 0) continue;
                if (JsonUtilities.HasJsonIgnoreAttribute(prop)) continue;
                propertyList.Add(prop);
            }

            // The name map is case-insensitive and serves only the JsonElement paths.
            // PropertiesArray feeds the UTF-8 scan, which compares ordinally. So a JSON name
            // "name" matches a property Name under reference handling but is skipped by the reader
            // paths.
            var builder = new Dictionary<string, PropertySetterInfo>(propertyList.Count, StringComparer.OrdinalIgnoreCase);
            var array = new PropertySetterInfo[propertyList.Count];
            var idx = 0;
            foreach (var prop in propertyList)
            {
                var info = new PropertySetterInfo(prop, type);
                // When two properties differ only in case, both stay in the array and the later
                // one wins in the map.
                builder[prop.Name] = info;
                array[idx++] = info;
            }

            PropertiesArray = array;
            // The frozen copy keeps the same case-insensitive comparer, so lookups behave exactly
            // like the builder dictionary.
            PropertySettersFrozen = builder.ToFrozenDictionary(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// UTF-8 property lookup - ordinal scan of PropertiesArray via ValueTextEquals.
        /// O(n) scan but avoids UTF-16 materialization of the property name.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool TryGetPropertyUtf8(ref Utf8JsonReader reader, out PropertySetterInfo? propInfo)
        {
            // reader is positioned at PropertyName - scan all properties with ordinal UTF-8 compare
            foreach (var candidate in PropertiesArray)
            {
                // The first ordinal match wins. The scan costs up to one comparison per settable
                // property for every JSON property name, e.g. up to 20 comparisons for a type with
                // 20 settable properties.
                if (reader.ValueTextEquals(candidate.NameUtf8))
                {
                    propInfo = candidate;
                    return true;
                }
            }
            // No match leaves propInfo null, and the callers then skip the property's value.
            propInfo = null;
            return false;
        }
    }

    /// <summary>
    /// Pre-compiled property setter info (replaces JsonProperty)
    /// </summary>
    private sealed class PropertySetterInfo
    {
        /// <summary>
        /// Declared type of the property, Nullable&lt;T&gt; included; nested objects and arrays are
        /// built from this type.
        /// </summary>
        public readonly Type PropertyType;
        /// <summary>
        /// T for a Nullable&lt;T&gt; property, otherwise the property type itself; string and
        /// number dispatch use this.
        /// </summary>
        public readonly Type UnderlyingType;
        /// <summary>
        /// Computed once from UnderlyingType, so int and int? both get Int32 here.
        /// </summary>
        public readonly TypeCode PropertyTypeCode;
        public readonly bool IsNullable;
        /// <summary>
        /// True when the property is an enumerable other than string whose element type GetIdInfo
        /// reports as an Id type. The merge paths then update elements by Id instead of replacing
        /// the collection.
        /// </summary>
        public readonly bool IsIIdCollection;
        public readonly Type? ElementType;
        /// <summary>
        /// Type of the element's Id as reported by GetIdInfo; incoming Id values are read as this
        /// type so they compare equal to the values from ElementIdGetter.
        /// </summary>
        public readonly Type? ElementIdType;
        /// <summary>
        /// Compiled getter for the element type's "Id" property; it stays null when the element
        /// type has no property of that name.
        /// </summary>
        public readonly Func<object, object?>? ElementIdGetter;
        /// <summary>
        /// UTF-8 form of the CLR property name, compared against JSON property names in
        /// TryGetPropertyUtf8.
        /// </summary>
        public readonly byte[] NameUtf8;

        /// <summary>Primary compiled setter (always used for type-safe assignment).</summary>
        private readonly Action<object, object?> _setter;

        /// <summary>Primary compiled getter.</summary>
        private readonly Func<object, object?> _getter;

        // --- Hot-path typed setters (Option B: reduce boxing on common primitive types) ---
        // These avoid boxing int/long/double/bool/decimal/float/DateTime/Guid when the JSON token type
        // is compatible with the property type. The _setter delegate remains the canonical, type-safe path.

        internal readonly Action<object, int>? _setInt32;
        /// <summary>
        /// Each of these typed setters is non-null only when the property type is exactly that
        /// primitive; at most one of them is set per property.
        /// </summary>
        internal readonly Action<object, long>? _setInt64;
        internal readonly Action<object, double>? _setDouble;
        internal readonly Action<object, bool>? _setBool;
        internal readonly Action<object, decimal>? _setDecimal;
        internal readonly Action<object, float>? _setSingle;
        internal readonly Action<object, DateTime>? _setDateTime;
        internal readonly Action<object, Guid>? _setGuid;


        // Pre-boxed bool constants to avoid per-call boxing in TrySetValueDirect
        private static readonly object BoxedTrue = true;
        /// <summary>
        /// Reusing one box per value means writing a bool? or object-typed property from a literal
        /// allocates nothing.
        /// </summary>
        private static readonly object BoxedFalse = false;

        public PropertySetterInfo(PropertyInfo prop, Type declaringType)
        {
            PropertyType = prop.PropertyType;
            // For a Nullable<T> property GetUnderlyingType returns T; for every other type it
            // returns null, and the property type itself is used.
            var underlying = Nullable.GetUnderlyingType(PropertyType);
            IsNullable = underlying != null;
            UnderlyingType = underlying ?? PropertyType;
            PropertyTypeCode = Type.GetTypeCode(UnderlyingType);

            // Pre-encode property name as UTF-8 bytes once (reused for all objects with this property)
            NameUtf8 = Encoding.UTF8.GetBytes(prop.Name);

            // ALWAYS compile the object-based setter/getter first (type-safe generic fallback)
            // This handles ALL types including custom POCOs, enums, DateTimes, Guids, etc.
            _setter = CreateCompiledSetter(declaringType, prop);
            // The getter is needed by the merge paths, which read the current collection or nested
            // object before deciding whether to write.
            _getter = CreateCompiledGetter(declaringType, prop);

            // Option B: typed setters for common primitive types (no object boxing).
            // Only for non-nullable properties, so a JSON null is never replaced by a default value.
            if (!IsNullable)
            {
                // Only an exact type match gets a typed setter. An enum or short property
                // therefore keeps just the boxed _setter, and TrySetValueDirect returns false for
                // its numbers.
                if (PropertyType == IntType) _setInt32 = CreateTypedSetter<int>(declaringType, prop);
                else if (PropertyType == LongType) _setInt64 = CreateTypedSetter<long>(declaringType, prop);
                else if (PropertyType == DoubleType) _setDouble = CreateTypedSetter<double>(declaringType, prop);
                else if (PropertyType == BoolType) _setBool = CreateTypedSetter<bool>(declaringType, prop);
                else if (PropertyType == DecimalType) _setDecimal = CreateTypedSetter<decimal>(declaringType, prop);
                else if (PropertyType == FloatType) _setSingle = CreateTypedSetter<float>(declaringType, prop);
                else if (PropertyType == DateTimeType) _setDateTime = CreateTypedSetter<DateTime>(declaringType, prop);
                else if (PropertyType == GuidType) _setGuid = CreateTypedSetter<Guid>(declaringType, prop);
            }

            // IIdCollection detection
            ElementType = JsonUtilities.GetCollectionElementType(prop.PropertyType);
            // Strings are excluded even though they are IEnumerable, so a string property never
            // counts as a collection of chars.
            if (ElementType != null && ElementType != typeof(object) &&
                typeof(System.Collections.IEnumerable).IsAssignableFrom(PropertyType) &&
                PropertyType != StringType && ElementType != null)
            {
                var idInfo = JsonUtilities.GetIdInfo(ElementType);
                // Without an Id element type the property is an ordinary collection and is
                // replaced wholesale when read.
                if (idInfo.IsId)
                {
                    IsIIdCollection = true;
                    ElementIdType = idInfo.IdType;
                    // The getter is looked up by the fixed name "Id" on the element type, matching
                    // the "Id" name the JsonElement merge reads from the JSON.
                    var idProp = ElementType.GetProperty("Id");
                    if (idProp != null) ElementIdGetter = CreateCompiledGetter(ElementType, idProp);
                }
            }
        }

        /// <summary>
        /// Compiled setter via expression tree (no reflection at call time).
        /// (obj, value) => ((TDeclaringType)obj).Property = (TPropertyType)value
        /// </summary>
        private static Action<object, object?> CreateCompiledSetter(Type declaringType, PropertyInfo prop)
        {
            var objParam = Expression.Parameter(typeof(object), "obj");
            var valParam = Expression.Parameter(typeof(object), "value");

            // Struct declaring types are unboxed rather than converted, so the assignment lands on
            // the boxed instance passed in and not on a copy of it.
            var castObj = declaringType.IsValueType ? Expression.Unbox(objParam, declaringType) : Expression.Convert(objParam, declaringType);
            // Converting from object unboxes or casts to the exact property type. So a boxed int
            // passed for a long property throws InvalidCastException, and null for a non-nullable
            // value type cannot be assigned.
            var castVal = Expression.Convert(valParam, prop.PropertyType);
            var propAccess = Expression.Property(castObj, prop);
            var assign = Expression.Assign(propAccess, castVal);

            return Expression.Lambda<Action<object, object?>>(assign, objParam, valParam).Compile();
        }

        private static Func<object, object?> CreateCompiledGetter(Type declaringType, PropertyInfo prop)
        {
            var objParam = Expression.Parameter(typeof(object), "obj");
            // The getter converts rather than unboxes, so for struct declaring types it reads from
            // a copy; for reading that gives the same value.
            var castObj = Expression.Convert(objParam, declaringType);
            var propAccess = Expression.Property(castObj, prop);
            // Value-type property values are boxed on every call, so each read of an int property
            // returns a new box.
            var castResult = Expression.Convert(propAccess, typeof(object));

            return Expression.Lambda<Func<object, object?>>(castResult, objParam).Compile();
        }

        /// <summary>
        /// Option B helper: typed setter for non-nullable primitives (int/long/etc.) to avoid boxing.
        /// (obj, value) => ((TDeclaringType)obj).Property = (TProp)value
        /// </summary>
        private static Action<object, T> CreateTypedSetter<T>(Type declaringType, PropertyInfo prop)
        {
            var objParam = Expression.Parameter(typeof(object), "obj");
            var valParam = Expression.Parameter(typeof(T), "value");

            // The value parameter is already typed T, so the compiled lambda assigns without any
            // conversion or boxing.
            var castObj = declaringType.IsValueType ? Expression.Unbox(objParam, declaringType) : Expression.Convert(objParam, declaringType);
            var propAccess = Expression.Property(castObj, prop);
            var assign = Expression.Assign(propAccess, valParam);

            return Expression.Lambda<Action<object, T>>(assign, objParam, valParam).Compile();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetValue(object target, object? value) => _setter(target, value);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public object? GetValue(object target) => _getter(target);

        /// <summary>
        /// Option B fast path: sets typed value directly from UTF-8 reader without boxing.
        /// Returns true if value was handled (caller skips ReadValueFromReaderCached).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool TrySetValueDirect(object target, ref Utf8JsonReader reader)
        {
            // The reader must already sit on the value token. Every true result means the property
            // has been dealt with; false means nothing was written.
            var tokenType = reader.TokenType;

            if (tokenType == JsonTokenType.Null)
            {
                // A JSON null is written only where null can be stored: nullable value types and
                // reference types.
                if (IsNullable || !PropertyType.IsValueType)
                {
                    _setter(target, null);
                    return true;
                }
                // For a non-nullable value type nothing is written and true is returned, so the
                // property keeps its current value: default in a freshly built object, the old
                // value when populating.
                return true; // non-nullable value type: leave default(T)
            }

            if (tokenType == JsonTokenType.True)
            {
                // Without a typed bool setter the shared box goes through _setter. That works for
                // bool? or object properties; for an unrelated type the setter's cast throws
                // InvalidCastException, which the public entry points wrap.
                if (_setBool != null) { _setBool(target, true); return true; }
                _setter(target, BoxedTrue);
                return true;
            }

            if (tokenType == JsonTokenType.False)
            {
                if (_setBool != null) { _setBool(target, false); return true; }
                _setter(target, BoxedFalse);
                return true;
            }

            if (tokenType == JsonTokenType.Number)
            {
                // At most one typed setter is non-null, so the order of these checks does not
                // matter. The reader getters throw FormatException when the number does not fit,
                // e.g. 3.5 or 3000000000 for an int.
                if (_setInt32 != null) { _setInt32(target, reader.GetInt32()); return true; }
                if (_setInt64 != null) { _setInt64(target, reader.GetInt64()); return true; }
                if (_setDouble != null) { _setDouble(target, reader.GetDouble()); return true; }
                if (_setDecimal != null) { _setDecimal(target, reader.GetDecimal()); return true; }
                if (_setSingle != null) { _setSingle(target, reader.GetSingle()); return true; }
                // Byte, Short, etc. → fallback to generic path (TypeCode switch is already optimized there)
                return false;
            }

            if (tokenType == JsonTokenType.String)
            {
                // Strings are the common case and are handled without any further type tests.
                if (UnderlyingType == StringType)
                {
                    _setter(target, reader.GetString());
                    return true;
                }
                // GetDateTime and GetGuid accept only the formats System.Text.Json supports and
                // throw FormatException for other text.
                if (_setDateTime != null) { _setDateTime(target, reader.GetDateTime()); return true; }
                if (_setGuid != null) { _setGuid(target, reader.GetGuid()); return true; }
                // Enum / DateTimeOffset / TimeSpan → boxing unavoidable, fallback
                return false;
            }

            // False tells the caller to read the value through the boxed ReadValueFromReaderCached
            // path, which also handles objects and arrays.
            return false; // StartObject, StartArray, etc. → handled by ReadValueFromReaderCached
        }
    }

    #endregion

    #region Public API

    /// <summary>
    /// Deserializes a JSON string directly to object.
    /// </summary>
    /// <typeparam name="T">Target type.</typeparam>
    /// <param name="json">JSON string.</param>
    /// <returns>Deserialized object.</returns>
    /// <exception cref="AcJsonDeserializationException">Thrown when deserialization fails.</exception>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T? Deserialize<T>(string json) => Deserialize<T>(json, in AcJsonSerializerOptions.Default);


    /// <inheritdoc cref="Deserialize{T}(ReadOnlySpan{byte},AcJsonSerializerOptions)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T? Deserialize<T>(ReadOnlySpan<byte> utf8Json) => Deserialize<T>(utf8Json, AcJsonSerializerOptions.Default);

    /// <summary>
    /// Deserializes a UTF-8 JSON buffer directly.
    /// Avoids UTF-8 → UTF-16 → UTF-8 round-trip.
    /// Uses <see cref="Utf8JsonReader"/> for zero-copy token streaming.
    /// </summary>
    /// <typeparam name="T">Target type.</typeparam>
    /// <param name="utf8Json">UTF-8 encoded JSON buffer.</param>
    /// <param name="options">Deserialization options.</param>
    /// <returns>Deserialized object.</returns>
    /// <exception cref="AcJsonDeserializationException">Thrown when deserialization fails.</exception>
    public static T? Deserialize<T>(ReadOnlySpan<byte> utf8Json, in AcJsonSerializerOptions options)
    {
        // An empty buffer gives default(T): null for reference and nullable types.
        if (utf8Json.IsEmpty) return default;
        // Only the exact four bytes of the null literal are caught here; any other input goes to
        // the parser.
        if (utf8Json.Length == 4 && utf8Json.SequenceEqual("null"u8)) return default;

        var targetType = typeof(T);

        try
        {
            // This span overload goes straight to the reader or to the document. It skips the
            // primitive fast path and ValidateJson that the string overloads run first.
            if (!options.UseReferenceHandling)
            {
                // Direct Utf8JsonReader path - uses ReadOnlySpan<byte> interface directly
                var reader = new Utf8JsonReader(utf8Json, new JsonReaderOptions { MaxDepth = options.MaxDepth });
                if (!reader.Read()) return default;

                // The cast to T? throws InvalidCastException when the built object does not fit T,
                // and the catch below reports that as a conversion failure.
                return (T?)ReadValueFromReader(ref reader, targetType, options.MaxDepth, 0);
            }
            else
            {
                // $ref/$id path needs JsonElement for random access - copy to byte[] then parse
                var bytes = utf8Json.ToArray();
                // JsonDocument.Parse needs memory that outlives the span, so the bytes are copied
                // first. The document is disposed on exit, after its values have been copied into
                // the built objects.
                using var doc = JsonDocument.Parse(bytes);
                // The pooled context carries this call's MaxDepth and collects $id registrations
                // and deferred $ref properties until ResolveReferences.
                var context = DeserializationContextPool.Get(in options);
                try
                {
                    var result = ReadValue(doc.RootElement, targetType, context, depth: 0);
                    // Forward $ref values are recorded while reading and filled only here, once
                    // every $id in the tree has been registered.
                    context.ResolveReferences();
                    return (T?)result;
                }
                finally
                {
                    // The context is returned even when reading throws, so a failed call still
                    // leaves it cleared for reuse.
                    DeserializationContextPool.Return(context);
                }
            }
        }
        catch (AcJsonDeserializationException)
        {
            // Exceptions that already carry the target type pass through unchanged, so nested
            // failures are not wrapped twice. Other exception types also escape unwrapped, for
            // example ArgumentException from Enum.Parse on an unknown name.
            throw; // Already wrapped
        }
        catch (JsonException ex)
        {
            // The span overloads pass json: null, so the exception carries no source text; the
            // string overloads attach the input.
            throw new AcJsonDeserializationException(
                $"Failed to parse JSON for type '{targetType.Name}': {ex.Message}",
                json: null,
                targetType: targetType,
                innerException: ex);
        }
        catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException)
        {
            // Format, cast and overflow errors come from value conversion rather than syntax,
            // hence the separate message.
            throw new AcJsonDeserializationException(
                $"Failed to convert JSON value for type '{targetType.Name}': {ex.Message}",
                json: null,
                targetType: targetType,
                innerException: ex);
        }
    }

    /// <summary>
    /// Deserializes UTF-8 JSON to specific type (non-generic version).
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static object? Deserialize(ReadOnlySpan<byte> utf8Json, Type targetType) => Deserialize(utf8Json, targetType, AcJsonSerializerOptions.Default);


    /// <inheritdoc cref="Deserialize(ReadOnlySpan{byte},Type,AcJsonSerializerOptions)"/>
    public static object? Deserialize(ReadOnlySpan<byte> utf8Json, in Type targetType, in AcJsonSerializerOptions options)
    {
        if (utf8Json.IsEmpty) return null;
        // The non-generic span overload follows the same flow as the generic one but returns the
        // object without a final cast.
        if (utf8Json.Length == 4 && utf8Json.SequenceEqual("null"u8)) return null;

        try
        {
            if (!options.UseReferenceHandling)
            {
                // Direct pull path: UTF-8 bytes → tokens → ReadValueFromReader → object (no JsonDocument)
                var reader = new Utf8JsonReader(utf8Json, new JsonReaderOptions { MaxDepth = options.MaxDepth });
                if (!reader.Read()) return null;

                // Depth starts at 0 for the root value; each nested object or array adds one.
                return ReadValueFromReader(ref reader, targetType, options.MaxDepth, 0);
            }
            else
            {
                // Reference handling path: needs JsonElement for random access
                var bytes = utf8Json.ToArray();
                using var doc = JsonDocument.Parse(bytes);
                var context = DeserializationContextPool.Get(in options);
                try
                {
                    var result = ReadValue(doc.RootElement, targetType, context, depth: 0);
                    // References are resolved before the context goes back to the pool in the
                    // finally block.
                    context.ResolveReferences();
                    return result;
                }
                finally
                {
                    DeserializationContextPool.Return(context);
                }
            }
        }
        catch (AcJsonDeserializationException)
        {
            throw; // Already wrapped
        }
        catch (JsonException ex)
        {
            throw new AcJsonDeserializationException(
                $"Failed to parse JSON for type '{targetType.Name}': {ex.Message}",
                json: null,
                targetType: targetType,
                innerException: ex);
        }
        catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException)
        {
            throw new AcJsonDeserializationException(
                $"Failed to convert JSON value for type '{targetType.Name}': {ex.Message}",
                json: null,
                targetType: targetType,
                innerException: ex);
        }
    }

    /// <summary>
    /// Deserializes a JSON string directly to object with the given options.
    /// </summary>
    /// <typeparam name="T">Target type.</typeparam>
    /// <param name="json">JSON string.</param>
    /// <param name="options">Deserialization options.</param>
    /// <returns>Deserialized object.</returns>
    /// <exception cref="AcJsonDeserializationException">Thrown when deserialization fails.</exception>
    public static T? Deserialize<T>(string json, in AcJsonSerializerOptions options)
    {
        // Only the exact text "null" is treated as a JSON null here; other text goes on to the
        // fast path or the parser.
        if (string.IsNullOrEmpty(json) || json == "null") return default;

        var targetType = typeof(T);

        try
        {
            // Runs before ValidateJson, so a scalar target takes the raw text directly, e.g. "42"
            // becomes 42 through int.Parse. For targets that are not supported scalars it returns
            // false and normal parsing continues.
            if (TryDeserializePrimitiveFast(json, targetType, out var fastResult))
                return (T?)fastResult;

            // Rejects shape mismatches, such as an array for a non-collection target, before any
            // parsing work is done.
            ValidateJson(json, targetType);

            // The reader path encodes the string to UTF-8 inside DeserializeWithUtf8Reader and
            // needs no document.
            if (!options.UseReferenceHandling)
            {
                // Direct Utf8JsonReader path: no JsonDocument allocation
                return DeserializeWithUtf8Reader<T>(json, options.MaxDepth);
            }

            // Reference handling path: needs JsonDocument
            using var doc = JsonDocument.Parse(json);
            // Everything from the pool take to the return is kept inside the try and finally, so
            // the context never leaks out of the pool on failure.
            var context = DeserializationContextPool.Get(in options);
            try
            {
                // Reading starts at depth 0 and is compared against the context's MaxDepth in
                // ReadObject and ReadArray.
                var result = ReadValue(doc.RootElement, targetType, context, 0);
                context.ResolveReferences();
                return (T?)result;
            }
            finally
            {
                DeserializationContextPool.Return(context);
            }
        }
        catch (AcJsonDeserializationException)
        {
            throw; // Already wrapped
        }
        catch (JsonException ex)
        {
            throw new AcJsonDeserializationException(
                $"Failed to parse JSON for type '{targetType.Name}': {ex.Message}",
                json: json,
                targetType: targetType,
                innerException: ex);
        }
        catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException)
        {
            throw new AcJsonDeserializationException(
                $"Failed to convert JSON value for type '{targetType.Name}': {ex.Message}",
                json: json,
                targetType: targetType,
                innerException: ex);
        }
    }

    /// <summary>
    /// Deserializes a JSON string to specific type.
    /// </summary>
    /// <param name="json">JSON string.</param>
    /// <param name="targetType">Target type.</param>
    /// <returns>Deserialized object.</returns>
    /// <exception cref="AcJsonDeserializationException">Thrown when deserialization fails.</exception>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static object? Deserialize(string json, Type targetType) => Deserialize(json, targetType, AcJsonSerializerOptions.Default);

    /// <inheritdoc cref="Deserialize(string,Type,AcJsonSerializerOptions)"/>
    public static object? Deserialize(string json, in Type targetType, in AcJsonSerializerOptions options)
    {
        // Same null and empty handling as the generic string overload.
        if (string.IsNullOrEmpty(json) || json == "null") return null;

        try
        {
            // Detect array/object start to avoid unnecessary primitive fast-path attempts
            var firstChar = json[0];
            // Only the first character is inspected, so text starting with [ or { skips the scalar
            // fast path entirely.
            var isArray = firstChar == '[';
            var isObject = firstChar == '{';

            if (!isArray && !isObject)
            {
                // A scalar target with non-scalar text still reaches this call. Parse failures
                // here surface as FormatException and are wrapped below.
                if (TryDeserializePrimitiveFast(json, targetType, out var fastResult))
                    return fastResult;
            }

            // Validation applies to every input that the fast path did not take.
            ValidateJson(json, targetType);

            if (!options.UseReferenceHandling)
            {
                // Direct Utf8JsonReader path: no JsonDocument allocation
                return DeserializeWithUtf8ReaderNonGeneric(json, targetType, options.MaxDepth);
            }
            else
            {
                // Reference handling path: needs JsonDocument
                var bytes = System.Text.Encoding.UTF8.GetBytes(json);
                // This overload encodes to a byte array before parsing; the resulting document is
                // the same as parsing the string directly.
                using var doc = JsonDocument.Parse(bytes);
                var context = DeserializationContextPool.Get(in options);
                try
                {
                    var result = ReadValue(doc.RootElement, targetType, context, 0);
                    context.ResolveReferences();
                    return result;
                }
                finally
                {
                    DeserializationContextPool.Return(context);
                }
            }
        }
        catch (AcJsonDeserializationException)
        {
            throw; // Already wrapped
        }
        catch (JsonException ex)
        {
            throw new AcJsonDeserializationException(
                $"Failed to parse JSON for type '{targetType.Name}': {ex.Message}",
                json: json,
                targetType: targetType,
                innerException: ex);
        }
        catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException)
        {
            throw new AcJsonDeserializationException(
                $"Failed to convert JSON value for type '{targetType.Name}': {ex.Message}",
                json: json,
                targetType: targetType,
                innerException: ex);
        }
    }

    /// <summary>
    /// Populates (deserializes into) an existing instance (merge behavior).
    /// </summary>
    /// <typeparam name="T">Target type.</typeparam>
    /// <param name="json">JSON string.</param>
    /// <param name="target">Target object instance.</param>
    /// <exception cref="AcJsonDeserializationException">Thrown when deserialization fails.</exception>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Populate<T>(string json, T target) where T : class =>
        Populate(json, target, in AcJsonSerializerOptions.Default);
    /// <summary>
    /// The generic overload passes target.GetType(), so the properties of the runtime type are
    /// filled, not only those declared on T.
    /// </summary>
    public static void Populate<T>(string json, T target, in AcJsonSerializerOptions options) where T : class
    {
        // Null is refused before anything is parsed.
        ArgumentNullException.ThrowIfNull(target, nameof(target));
        // Empty text and the literal null leave the target untouched.
        if (string.IsNullOrEmpty(json) || json == "null") return;
        // Populate never creates a new root object; the given instance is always the one filled.
        PopulateInternal(json, target, target.GetType(), in options);
    }

    /// <inheritdoc cref="Populate(string,object,Type,AcJsonSerializerOptions)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Populate(string json, object target) => Populate(json, target, target.GetType(), in AcJsonSerializerOptions.Default);

    /// <inheritdoc cref="Populate(string,object,Type,AcJsonSerializerOptions)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Populate(string json, object target, in AcJsonSerializerOptions options) => Populate(json, target, target.GetType(), in options);

    /// <inheritdoc cref="Populate(string,object,Type,AcJsonSerializerOptions)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Populate(string json, object target, Type targetType) => Populate(json, target, in targetType, in AcJsonSerializerOptions.Default);


    /// <inheritdoc cref="Populate(string,object,Type,AcJsonSerializerOptions)"/>
    public static void Populate(string json, object target, in Type targetType, in AcJsonSerializerOptions options)
    {
        ArgumentNullException.ThrowIfNull(target, nameof(target));
        if (string.IsNullOrEmpty(json) || json == "null") return;
        // An explicit targetType picks the metadata used for matching, which may differ from the
        // runtime type of target.
        PopulateInternal(json, target, targetType, in options);
    }

    /// <summary>
    /// Internal implementation for populating an existing instance.
    /// </summary>
    private static void PopulateInternal(string json, object target, in Type targetType, in AcJsonSerializerOptions options)
    {
        try
        {
            // Validation runs first, so an array sent to a non-collection target fails before any
            // property is written.
            ValidateJson(json, targetType);

            if (!options.UseReferenceHandling)
            {
                // Direct Utf8JsonReader path: no JsonDocument allocation
                var firstChar = json[0];
                // The shape comes from the raw first character, so the text must begin directly
                // with [ or {. Anything else, leading whitespace included, ends in the exception
                // below.
                if (firstChar == '[')
                {
                    // An array replaces the list's contents: PopulateListWithUtf8Reader clears the
                    // list before adding the parsed items.
                    if (target is IList targetList)
                        PopulateListWithUtf8Reader(json, targetList, targetType, options.MaxDepth);
                    else
                        throw new AcJsonDeserializationException(
                            $"Cannot populate non-list target '{targetType.Name}' with JSON array",
                            json, targetType);
                    return;
                }
                if (firstChar == '{')
                {
                    var metadata = GetTypeMetadata(targetType);
                    // Objects are merged: properties absent from the JSON keep their values, and
                    // existing nested objects and Id collections are updated in place.
                    PopulateObjectWithUtf8Reader(json, target, metadata, options.MaxDepth);
                    return;
                }
                // Scalars and strings cannot populate an object, so they are refused with the
                // offending character in the message.
                throw new AcJsonDeserializationException(
                    $"Cannot populate object with JSON starting with '{firstChar}'",
                    json, targetType);
            }
            else
            {
                // Reference handling path: needs JsonDocument
                using var doc = JsonDocument.Parse(json);
                // Unlike the reader path, the document path checks the parsed value kind, so
                // leading whitespace is accepted here.
                var root = doc.RootElement;

                var context = DeserializationContextPool.Get(in options);
                context.IsMergeMode = true; // Populate always uses merge mode for IIdCollections
                try
                {
                    // A JSON array on this path also clears the list. Merging by Id happens only
                    // for Id collection properties inside objects.
                    if (root.ValueKind == JsonValueKind.Array)
                    {
                        if (target is IList targetList)
                            PopulateList(in root, targetList, targetType, context, 0);
                        else
                            throw new AcJsonDeserializationException(
                                $"Cannot populate non-list target '{targetType.Name}' with JSON array",
                                json, targetType);
                        // References found inside the list items are resolved before the early
                        // return.
                        context.ResolveReferences();
                        return;
                    }

                    if (root.ValueKind == JsonValueKind.Object)
                    {
                        var metadata = GetTypeMetadata(targetType);
                        // Reference handling and merging share one walk here: $ref values are
                        // deferred while nested objects and Id collections merge in place.
                        PopulateObjectInternalMerge(in root, target, metadata, context, 0);
                    }
                    else
                    {
                        throw new AcJsonDeserializationException(
                            $"Cannot populate object with JSON value of kind '{root.ValueKind}'",
                            json, targetType);
                    }

                    // Runs after the whole object is merged, so forward references into newly
                    // created objects resolve too.
                    context.ResolveReferences();
                }
                finally
                {
                    DeserializationContextPool.Return(context);
                }
            }
        }
        catch (AcJsonDeserializationException)
        {
            throw;
        }
        catch (JsonException ex)
        {
            // These messages say "population" so they can be told apart from plain deserialization
            // failures.
            throw new AcJsonDeserializationException(
                $"Failed to parse JSON for population of type '{targetType.Name}': {ex.Message}",
                json: json,
                targetType: targetType,
                innerException: ex);
        }
        catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException)
        {
            throw new AcJsonDeserializationException(
                $"Failed to convert JSON value during population of type '{targetType.Name}': {ex.Message}",
                json: json,
                targetType: targetType,
                innerException: ex);
        }
    }

    #endregion

    #region Utf8JsonReader-based Deserialization (Non-ReferenceHandling Path)

    /// <summary>
    /// Deserializes JSON string directly using Utf8JsonReader - avoids JsonDocument.Parse entirely.
    /// Used when UseReferenceHandling = false.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static T? DeserializeWithUtf8Reader<T>(string json, byte maxDepth)
    {
        // GetUtf8Bytes returns a buffer that can be longer than the encoded text, so only
        // byteLength bytes are read. Strings taken from the span are copies, so the result does
        // not depend on the buffer after it is returned.
        var (utf8Bytes, byteLength) = JsonUtilities.GetUtf8Bytes(json);
        try
        {
            var span = utf8Bytes.AsSpan(0, byteLength);
            var reader = new Utf8JsonReader(span, new JsonReaderOptions { MaxDepth = maxDepth });

            // An input with no tokens gives default(T).
            if (!reader.Read()) return default;

            // The cast throws InvalidCastException when the produced object does not fit T. That
            // exception is wrapped by the caller.
            return (T?)ReadValueFromReader(ref reader, typeof(T), maxDepth, 0);
        }
        finally
        {
            // Runs even when reading throws, so the buffer is always handed back through
            // ReturnUtf8Buffer.
            JsonUtilities.ReturnUtf8Buffer(utf8Bytes);
        }
    }

    /// <summary>
    /// Non-generic version: Deserializes JSON string directly using Utf8JsonReader.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static object? DeserializeWithUtf8ReaderNonGeneric(string json, Type targetType, byte maxDepth)
    {
        // The non-generic variant encodes and frees the buffer in the same way but returns the
        // object without a cast.
        var (utf8Bytes, byteLength) = JsonUtilities.GetUtf8Bytes(json);
        try
        {
            var span = utf8Bytes.AsSpan(0, byteLength);
            var reader = new Utf8JsonReader(span, new JsonReaderOptions { MaxDepth = maxDepth });

            if (!reader.Read()) return null;

            return ReadValueFromReader(ref reader, targetType, maxDepth, 0);
        }
        finally
        {
            JsonUtilities.ReturnUtf8Buffer(utf8Bytes);
        }
    }

    /// <summary>
    /// Core deserialization from Utf8JsonReader - true pull-based, no JsonDocument allocation.
    /// Reader must be positioned at the value token (after Read()).
    /// </summary>
    private static object? ReadValueFromReader(ref Utf8JsonReader reader, Type targetType, byte maxDepth, int depth)
    {
        // Booleans come back boxed whatever targetType says, so a mismatch shows up later as
        // InvalidCastException in a setter or the final cast. Object and array readers return with
        // the reader on the matching end token, so the caller's next Read moves past the value.
        switch (reader.TokenType)
        {
            case JsonTokenType.Null:
                return null;

            case JsonTokenType.True:
                return true;

            case JsonTokenType.False:
                return false;

            case JsonTokenType.Number:
                return ReadNumberFromReader(ref reader, targetType);

            case JsonTokenType.String:
                return ReadStringFromReader(ref reader, targetType);

            case JsonTokenType.StartObject:
                return ReadObjectFromReader(ref reader, targetType, maxDepth, depth);

            case JsonTokenType.StartArray:
                return ReadArrayFromReader(ref reader, targetType, maxDepth, depth);

            // Tokens that do not start a value yield null without moving the reader.
            default:
                return null;
        }
    }

    /// <summary>
    /// Read number - cached PropertySetterInfo.PropertyTypeCode avoids repeated Type.GetTypeCode call.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static object? ReadNumberFromReaderCached(ref Utf8JsonReader reader, PropertySetterInfo propInfo)
    {
        // Enum types report the TypeCode of their underlying integral type, so an int-backed enum
        // takes the Int32 arm. The compiled setter then unboxes that int into the enum. Types with
        // no listed TypeCode, such as object, get a double.
        return propInfo.PropertyTypeCode switch
        {
            TypeCode.Int32 => reader.GetInt32(),
            TypeCode.Int64 => reader.GetInt64(),
            TypeCode.Double => reader.GetDouble(),
            TypeCode.Decimal => reader.GetDecimal(),
            TypeCode.Single => reader.GetSingle(),
            TypeCode.Byte => reader.GetByte(),
            TypeCode.Int16 => reader.GetInt16(),
            TypeCode.UInt16 => reader.GetUInt16(),
            TypeCode.UInt32 => reader.GetUInt32(),
            TypeCode.UInt64 => reader.GetUInt64(),
            TypeCode.SByte => reader.GetSByte(),
            _ => propInfo.UnderlyingType.IsEnum
                ? Enum.ToObject(propInfo.UnderlyingType, reader.GetInt32())
                : reader.GetDouble()
        };
    }

    /// <summary>
    /// Read string - cached property types avoid all reference comparisons at runtime.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static object? ReadStringFromReaderCached(ref Utf8JsonReader reader, PropertySetterInfo propInfo)
    {
        // UnderlyingType already has Nullable stripped, so DateTime? and DateTime both take the
        // DateTime branch.
        var underlying = propInfo.UnderlyingType;

        if (underlying == StringType)
            return reader.GetString();
        if (underlying == DateTimeType)
            return reader.GetDateTime();
        if (underlying == GuidType)
            return reader.GetGuid();
        if (underlying == DateTimeOffsetType)
            return reader.GetDateTimeOffset();
        // TimeSpan uses TimeSpan.Parse with the invariant culture, e.g. "01:30:00" gives 90
        // minutes; a null string gives a zero TimeSpan.
        if (underlying == TimeSpanType)
        {
            var ts = reader.GetString();
            return ts != null ? TimeSpan.Parse(ts, CultureInfo.InvariantCulture) : default(TimeSpan);
        }
        // Enum.Parse matches member names case-sensitively and also accepts numeric text such as
        // "2".
        if (underlying.IsEnum)
        {
            var enumStr = reader.GetString();
            return enumStr != null ? Enum.Parse(underlying, enumStr) : null;
        }
        // Strings for any other property type are returned as strings, and the setter's cast
        // decides whether they fit.
        return reader.GetString();
    }

    /// <summary>
    /// Read value - cached property types, no type comparisons in hot path.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static object? ReadValueFromReaderCached(ref Utf8JsonReader reader, PropertySetterInfo propInfo, byte maxDepth, int depth)
    {
        // Scalars use the per-property cached types. Nested objects and arrays get the declared
        // PropertyType, Nullable included, because a new instance of that type is built.
        switch (reader.TokenType)
        {
            case JsonTokenType.Null:
                return null;

            case JsonTokenType.True:
                return true;

            case JsonTokenType.False:
                return false;

            case JsonTokenType.Number:
                return ReadNumberFromReaderCached(ref reader, propInfo);

            case JsonTokenType.String:
                // Cached-type based string dispatch (no type comparisons on every value)
                return ReadStringFromReaderCached(ref reader, propInfo);

            // Nested objects go through the full dictionary check and metadata lookup for their
            // own type.
            case JsonTokenType.StartObject:
                // Nested object/array still needs full type awareness (generic path)
                return ReadObjectFromReader(ref reader, propInfo.PropertyType, maxDepth, depth);

            case JsonTokenType.StartArray:
                return ReadArrayFromReader(ref reader, propInfo.PropertyType, maxDepth, depth);

            default:
                return null;
        }
    }

    /// <summary>
    /// Same dispatch as the cached variant, but the TypeCode is computed per call from targetType.
    /// Used for top-level values, list elements and dictionary values, where there is no property
    /// info.
    /// </summary>
    private static object? ReadNumberFromReader(ref Utf8JsonReader reader, Type targetType)
    {
        // Nullable is unwrapped first, so a number read for int? is produced as a boxed int.
        var underlying = Nullable.GetUnderlyingType(targetType) ?? targetType;
        var tc = Type.GetTypeCode(underlying);
        return tc switch
        {
            TypeCode.Int32 => reader.GetInt32(),
            TypeCode.Int64 => reader.GetInt64(),
            TypeCode.Double => reader.GetDouble(),
            TypeCode.Decimal => reader.GetDecimal(),
            TypeCode.Single => reader.GetSingle(),
            TypeCode.Byte => reader.GetByte(),
            TypeCode.Int16 => reader.GetInt16(),
            TypeCode.UInt16 => reader.GetUInt16(),
            TypeCode.UInt32 => reader.GetUInt32(),
            TypeCode.UInt64 => reader.GetUInt64(),
            TypeCode.SByte => reader.GetSByte(),
            _ => underlying.IsEnum
                ? Enum.ToObject(underlying, reader.GetInt32())
                : reader.GetDouble() // Last resort for unknown number types
        };
    }

    /// <summary>
    /// Avoid repeated type comparisons by caching known types in static fields.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static object? ReadStringFromReader(ref Utf8JsonReader reader, Type targetType)
    {
        // Uses the same string dispatch as ReadStringFromReaderCached, with Nullable stripped here
        // on every call instead of once per property.
        var underlying = Nullable.GetUnderlyingType(targetType) ?? targetType;

        // Fast path: use reference comparison on cached types
        if (underlying == StringType)
        {
            return reader.GetString();
        }
        if (underlying == DateTimeType)
        {
            return reader.GetDateTime();
        }
        if (underlying == GuidType)
        {
            return reader.GetGuid();
        }
        if (underlying == DateTimeOffsetType)
        {
            return reader.GetDateTimeOffset();
        }
        // A null string gives a zero TimeSpan rather than null.
        if (underlying == TimeSpanType)
        {
            var ts = reader.GetString();
            return ts != null ? TimeSpan.Parse(ts, CultureInfo.InvariantCulture) : default(TimeSpan);
        }
        if (underlying.IsEnum)
        {
            var enumStr = reader.GetString();
            // Enum names must match case-sensitively.
            return enumStr != null ? Enum.Parse(underlying, enumStr) : null;
        }
        // Any other target gets the plain string.
        return reader.GetString();
    }

    /// <summary>
    /// Expects the reader on StartObject and returns with it on the matching EndObject, or past the
    /// whole value when it is skipped.
    /// </summary>
    private static object? ReadObjectFromReader(ref Utf8JsonReader reader, Type targetType, byte maxDepth, int depth)
    {
        // NOTE: Caller holds reader at StartObject token - we iterate PropertyName tokens directly.
        // This avoids JsonElement.GetRawText() + new Utf8JsonReader(rawBytes) per nested object.

        if (depth > maxDepth)
        {
            // With maxDepth 3, objects at depths 0 to 3 are read and an object at depth 4 is
            // skipped whole, since Skip on StartObject moves to its EndObject. The
            // Utf8JsonReader's own MaxDepth also applies and throws JsonException when exceeded.
            reader.Skip();
            return null;
        }

        // Dictionary handling
        if (JsonUtilities.IsDictionaryType(targetType, out var keyType, out var valueType))
        {
            // Dictionaries are detected before metadata is built, so this path never creates a
            // DeserializeTypeMetadata entry for a dictionary type.
            return ReadDictionaryFromReader(ref reader, keyType, valueType, maxDepth, depth);
        }

        var metadata = GetTypeMetadata(targetType);
        // A null CompiledConstructor leaves instance null and triggers the Activator fallback; for
        // a struct that yields a boxed default value.
        var instance = metadata.CompiledConstructor?.Invoke();

        if (instance is null)
        {
            try
            {
                // Activator.CreateInstance(Type) needs a parameterless constructor. A type with
                // only parameterized constructors fails with MissingMethodException, which becomes
                // a deserialization error naming the type.
                instance = Activator.CreateInstance(targetType);
            }
            catch (MissingMethodException ex)
            {
                throw new AcJsonDeserializationException(
                    $"Cannot deserialize type '{targetType.FullName}' because it does not have a parameterless constructor.",
                    json: null,
                    targetType: targetType,
                    innerException: ex);
            }
        }

        if (instance is null) return null;

        // Cached depth for nested object property value reads (avoids re-computing depth+1 per property)
        var nestedDepth = depth + 1;

        // reader is at StartObject - each Read() moves to the next PropertyName or the EndObject
        while (reader.Read())
        {
            if (reader.TokenType == JsonTokenType.EndObject)
                break;

            if (reader.TokenType != JsonTokenType.PropertyName)
                continue;

            // UTF-8 property name dispatch: ordinal scan via ValueTextEquals (no UTF-16 materialization).
            if (!metadata.TryGetPropertyUtf8(ref reader, out var propInfo) || propInfo is null)
            {
                // Unknown property: move to value token and skip (no instance lookup, no UTF-16 materialization)
                if (!reader.Read()) break;
                // Skip does nothing on a scalar token and jumps over a whole object or array, so
                // the Read plus Skip always leaves the reader on the last token of the unknown
                // value.
                reader.Skip();
                continue;
            }

            // Move reader to value token
            if (!reader.Read()) break;

            // Fast typed UTF-8 path: avoid object boxing for numeric/bool/string-enum when possible
            if (propInfo.TrySetValueDirect(instance, ref reader))
                continue;

            // Reached for containers and for values TrySetValueDirect declined, such as enums,
            // bytes or TimeSpan. Nested values are read one level deeper than this object.
            var propValue = ReadValueFromReaderCached(ref reader, propInfo, maxDepth, nestedDepth);
            // The boxed value goes through the canonical setter, whose cast enforces the exact
            // property type.
            propInfo.SetValue(instance, propValue);
        }

        // Every matched property has been set in JSON order; a property named twice keeps its last
        // value.
        return instance;
    }

    /// <summary>
    /// Deserializes an object when the reader is already positioned at the StartObject token.
    /// Used by list + IIdCollection paths where reader was pre-positioned.
    /// </summary>
    private static object? ReadObjectFromReaderAtStart(ref Utf8JsonReader reader, Type targetType,
        DeserializeTypeMetadata metadata, byte maxDepth, int depth)
    {
        // Same property loop as ReadObjectFromReader, but the metadata is passed in and there is
        // no dictionary check, so the Id merge can reuse one metadata lookup for every element.
        if (depth > maxDepth)
        {
            reader.Skip();
            return null;
        }

        // The caller's element metadata is used as is; targetType is needed only for the Activator
        // fallback and error messages.
        var instance = metadata.CompiledConstructor?.Invoke();
        if (instance is null)
        {
            try
            {
                instance = Activator.CreateInstance(targetType);
            }
            catch (MissingMethodException ex)
            {
                throw new AcJsonDeserializationException(
                    $"Cannot deserialize type '{targetType.FullName}' because it does not have a parameterless constructor.",
                    json: null,
                    targetType: targetType,
                    innerException: ex);
            }
        }

        if (instance is null) return null;

        var nestedDepth = depth + 1;

        while (reader.Read())
        {
            if (reader.TokenType == JsonTokenType.EndObject)
                break;

            if (reader.TokenType != JsonTokenType.PropertyName)
                continue;

            if (!metadata.TryGetPropertyUtf8(ref reader, out var propInfo) || propInfo is null)
            {
                if (!reader.Read()) break;
                reader.Skip();
                continue;
            }

            // Move reader to value token
            if (!reader.Read()) break;

            // Fast typed UTF-8 path: avoid object boxing for numeric/bool/string-enum when possible
            if (propInfo.TrySetValueDirect(instance, ref reader))
                continue;

            var propValue = ReadValueFromReaderCached(ref reader, propInfo, maxDepth, nestedDepth);
            propInfo.SetValue(instance, propValue);
        }

        return instance;
    }

    /// <summary>
    /// Expects the reader on StartArray and, once elements are read, returns with it on the
    /// matching EndArray.
    /// </summary>
    private static object? ReadArrayFromReader(ref Utf8JsonReader reader, Type targetType, byte maxDepth, int depth)
    {
        if (depth > maxDepth)
        {
            reader.Skip();
            return null;
        }

        var elementType = JsonUtilities.GetCollectionElementType(targetType);
        // GetCollectionElementType decides what counts as a collection; without an element type
        // null is returned.
        if (elementType == null) return null;

        var nestedDepth = depth + 1;
        var listFactory = JsonUtilities.GetOrCreateListFactory(elementType);
        // Elements are always gathered in a list from the cached factory first; the requested type
        // is produced from it afterwards.
        var list = listFactory();

        // Read array elements directly from reader - no JsonDocument wrapping
        while (reader.Read())
        {
            if (reader.TokenType == JsonTokenType.EndArray)
                break;

            var item = ReadValueFromReader(ref reader, elementType, maxDepth, nestedDepth);
            // Null elements are dropped, so [1, null, 2] read into a list of int? gives two items,
            // not three.
            if (item != null) list.Add(item);
        }

        if (targetType.IsArray)
        {
            var array = Array.CreateInstance(elementType, list.Count);
            // Arrays are copied out of the temporary list at their final length, so no resizing
            // happens on the array itself.
            list.CopyTo(array, 0);
            return array;
        }
        // If the gathered list is not already of the requested type, that type is constructed with
        // the list as its single constructor argument. A type without such a constructor makes
        // Activator throw MissingMethodException.
        return targetType.IsInstanceOfType(list) ? list : Activator.CreateInstance(targetType, list);
    }

    private static object ReadDictionaryFromReader(ref Utf8JsonReader reader, Type keyType, Type valueType, byte maxDepth, int depth)
    {
        // The result is always the closed DictionaryGenericType for the key and value types, built
        // through Activator and filled through the non-generic IDictionary interface.
        var dictType = DictionaryGenericType.MakeGenericType(keyType, valueType);
        var dict = (System.Collections.IDictionary)Activator.CreateInstance(dictType)!;
        var nestedDepth = depth + 1;

        while (reader.Read())
        {
            if (reader.TokenType == JsonTokenType.EndObject)
                break;

            if (reader.TokenType != JsonTokenType.PropertyName)
                continue;

            // GetString unescapes the property name; the Read that follows moves to the value
            // token.
            var propName = reader.GetString();
            if (propName == null || !reader.Read()) continue;

            object? key;
            // JSON keys are always strings and are converted per key type: "7" becomes 7 for int
            // keys, enum keys are parsed by name, and other key types go through
            // Convert.ChangeType with the invariant culture.
            if (keyType == StringType) key = propName;
            else if (keyType == IntType) key = int.Parse(propName, CultureInfo.InvariantCulture);
            else if (keyType == LongType) key = long.Parse(propName, CultureInfo.InvariantCulture);
            else if (keyType == GuidType) key = Guid.Parse(propName);
            else if (keyType.IsEnum) key = Enum.Parse(keyType, propName);
            else key = Convert.ChangeType(propName, keyType, CultureInfo.InvariantCulture);

            // Values are read one level deeper than the dictionary itself and may be objects,
            // arrays or scalars.
            var value = ReadValueFromReader(ref reader, valueType, maxDepth, nestedDepth);
            dict.Add(key!, value);
        }

        return dict;
    }

    private static void PopulateObjectWithUtf8Reader(string json, object target, DeserializeTypeMetadata metadata, byte maxDepth)
    {
        var (utf8Bytes, byteLength) = JsonUtilities.GetUtf8Bytes(json);
        try
        {
            var span = utf8Bytes.AsSpan(0, byteLength);
            var reader = new Utf8JsonReader(span, new JsonReaderOptions { MaxDepth = maxDepth });
            // Anything other than an object at the root ends the call without changing the target.
            if (!reader.Read() || reader.TokenType != JsonTokenType.StartObject) return;
            // The merge starts at depth 0, the same as a fresh read of the root.
            PopulateObjectMergeFromReader(ref reader, target, metadata, maxDepth, 0);
        }
        finally
        {
            JsonUtilities.ReturnUtf8Buffer(utf8Bytes);
        }
    }

    private static void PopulateListWithUtf8Reader(string json, IList targetList, in Type listType, byte maxDepth)
    {
        var (utf8Bytes, byteLength) = JsonUtilities.GetUtf8Bytes(json);
        try
        {
            var span = utf8Bytes.AsSpan(0, byteLength);
            var reader = new Utf8JsonReader(span, new JsonReaderOptions { MaxDepth = maxDepth });
            // Anything other than an array at the root leaves the list untouched, and it is not
            // even cleared.
            if (!reader.Read() || reader.TokenType != JsonTokenType.StartArray) return;

            var elementType = JsonUtilities.GetCollectionElementType(listType);
            if (elementType == null) return;

            // BeginUpdate/EndUpdate batching via IAcObservableCollection
            var observable = targetList as IAcObservableCollection;
            // BeginUpdate comes before Clear, so the collection can batch the clear and all
            // additions. EndUpdate runs in finally, so the batch closes even when parsing throws
            // midway and leaves the list partly filled.
            observable?.BeginUpdate();

            try
            {
                targetList.Clear();

                while (reader.Read())
                {
                    if (reader.TokenType == JsonTokenType.EndArray) break;
                    // Elements start at depth 1, the same level as the properties of a root
                    // object.
                    var item = ReadValueFromReader(ref reader, elementType, maxDepth, 1);
                    // Null elements are not added, matching ReadArrayFromReader.
                    if (item != null) targetList.Add(item);
                }
            }
            finally
            {
                observable?.EndUpdate();
            }
        }
        finally
        {
            JsonUtilities.ReturnUtf8Buffer(utf8Bytes);
        }
    }

    private static void PopulateObjectMergeFromReader(ref Utf8JsonReader reader, object target, DeserializeTypeMetadata metadata, byte maxDepth, int depth)
    {
        var nestedDepth = depth + 1;
        // Computed once for the whole object. With maxDepth 2, an object at depth 2 has
        // nestedDepth 3, so a property holding {...} or [...] is skipped while "Name":"x" is still
        // written.
        var isDepthExceeded = nestedDepth > maxDepth;

        while (reader.Read())
        {
            // Returning on EndObject leaves the reader there, which lets a nested merge hand
            // control back to the parent loop.
            if (reader.TokenType == JsonTokenType.EndObject)
                return;

            if (reader.TokenType != JsonTokenType.PropertyName)
                continue;

            // UTF-8 property name dispatch: ordinal scan via ValueTextEquals (no UTF-16 materialization).
            if (!metadata.TryGetPropertyUtf8(ref reader, out var propInfo) || propInfo is null)
            {
                if (!reader.Read()) return;
                reader.Skip();
                continue;
            }

            if (!reader.Read()) return; // advance to value token
            var tokenType = reader.TokenType;

            if (isDepthExceeded)
            {
                // Skip nested content
                if (tokenType != JsonTokenType.StartObject && tokenType != JsonTokenType.StartArray)
                {
                    // Scalars past the depth limit still use the typed fast path first, then the
                    // cached scalar reader.
                    if (!propInfo.TrySetValueDirect(target, ref reader))
                    {
                        var propValue = ReadPrimitiveFromReaderCached(ref reader, propInfo);
                        propInfo.SetValue(target, propValue);
                    }
                }
                else
                {
                    reader.Skip();
                }
                continue;
            }

            // Merge mode: IIdCollection merge support
            if (propInfo.IsIIdCollection && tokenType == JsonTokenType.StartArray)
            {
                // A null current collection falls through to the generic read below, which builds
                // a new collection and assigns it.
                var existingCollection = propInfo.GetValue(target);
                if (existingCollection != null)
                {
                    // The current depth is passed, not nestedDepth, because the merge adds one
                    // level itself.
                    MergeIIdCollectionFromReader(ref reader, existingCollection, propInfo, maxDepth, depth);
                    continue;
                }
            }

            // Merge mode: nested non-collection objects are populated in place
            if (tokenType == JsonTokenType.StartObject
                && !propInfo.PropertyType.IsPrimitive
                && propInfo.PropertyType != StringType
                && !JsonUtilities.IsDictionaryType(propInfo.PropertyType, out _, out _))
            {
                // Existing nested objects are filled in place, keeping their identity and any
                // properties the JSON omits. When the current value is null, a new instance is
                // built by the generic read below.
                var existingNestedValue = propInfo.GetValue(target);
                if (existingNestedValue != null)
                {
                    // Deserialize nested object INTO existing instance (don't replace)
                    var nestedMetadata = GetTypeMetadata(propInfo.PropertyType);
                    // The nested call consumes everything up to the nested EndObject and returns,
                    // so this loop continues with the next property.
                    PopulateObjectMergeFromReader(ref reader, existingNestedValue, nestedMetadata, maxDepth, nestedDepth);
                    continue;
                }
            }

            // Generic value (type-aware, cached)
            // Option B fast path: try typed setter first to avoid boxing on common primitives/strings
            if (propInfo.TrySetValueDirect(target, ref reader))
                continue;

            // Replaces the property outright; this covers scalars the fast path declined and
            // containers with no existing instance to merge into.
            var genericValue = ReadValueFromReaderCached(ref reader, propInfo, maxDepth, nestedDepth);
            propInfo.SetValue(target, genericValue);
        }
    }

    /// <summary>
    /// Reads a primitive UTF-8 value using the cached property types.
    /// No JsonElement allocations.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static object? ReadPrimitiveFromReaderCached(ref Utf8JsonReader reader, PropertySetterInfo propInfo)
    {
        // Covers only scalar tokens. Its one caller has already excluded objects and arrays; any
        // other token gives null.
        var tokenType = reader.TokenType;

        if (tokenType == JsonTokenType.Null)
            return null;
        if (tokenType == JsonTokenType.True)
            return true;
        if (tokenType == JsonTokenType.False)
            return false;
        if (tokenType == JsonTokenType.Number)
            return ReadNumberFromReaderCached(ref reader, propInfo);
        if (tokenType == JsonTokenType.String)
        {
            // Use cached type checks instead of runtime comparisons
            return ReadStringFromReaderCached(ref reader, propInfo);
        }

        return null;
    }

    /// <summary>
    /// UTF-8 direct IIdCollection merge: avoids JsonElement.GetRawText() + re-parse overhead.
    /// Reads nested objects directly from the Utf8JsonReader.
    /// </summary>
    private static void MergeIIdCollectionFromReader(ref Utf8JsonReader reader, object existingCollection,
        PropertySetterInfo propInfo, byte maxDepth, int depth)
    {
        // The non-null assertions rely on the caller having checked IsIIdCollection, which is set
        // together with ElementType and ElementIdType.
        var elementType = propInfo.ElementType!;
        var elementIdGetter = propInfo.ElementIdGetter!;
        var elementIdType = propInfo.ElementIdType!;
        // The existing collection must implement IList; otherwise the cast throws
        // InvalidCastException, reported as a conversion error.
        var existingList = (IList)existingCollection;
        var existingCount = existingList.Count;

        // BeginUpdate/EndUpdate batching - suppresses CollectionChanged during reader-based merge
        var observable = existingList as IAcObservableCollection;
        // Batching starts before the lookup is built and ends in finally, so observers never see a
        // half-open update.
        observable?.BeginUpdate();

        try
        {
            Dictionary<object, object>? existingById = null;
            // An empty collection needs no lookup, and every incoming element is appended.
            if (existingCount > 0)
            {
                existingById = new Dictionary<object, object>(existingCount);
                for (var i = 0; i < existingCount; i++)
                {
                    var item = existingList[i];
                    if (item == null) continue;
                    var id = elementIdGetter(item);
                    // Items whose Id is null or reported as default by IsDefaultValue are not
                    // indexed, so incoming elements never match them. With duplicate Ids the later
                    // item wins. Keys compare with object.Equals, so boxed Ids of the same type
                    // and value match.
                    if (id != null && !JsonUtilities.IsDefaultValue(id, elementIdType))
                        existingById[id] = item;
                }
            }

            // Elements of the collection sit one level below the property that holds it.
            var nestedDepth = depth + 1;

            // Pre-warm element type metadata ONCE for all nested objects in this array
            var elementMetadata = GetTypeMetadata(elementType);

            // reader is already positioned at StartArray
            while (reader.Read())
            {
                // Only the array's own EndArray ends the loop, because nested element readers
                // consume their own end tokens.
                if (reader.TokenType == JsonTokenType.EndArray)
                    break;

                // Direct UTF-8 read: element type -> avoid GetRawText() + re-parse
                if (reader.TokenType == JsonTokenType.StartObject)
                {
                    // Object element matching existing item by Id. A copy of the reader at the
                    // element's start lets a matched item be merged from the same text.
                    var elementStart = reader;
                    // Utf8JsonReader is a struct, so the copy just above keeps the position at the
                    // element's StartObject. The element is then parsed in full, which moves the
                    // main reader past its EndObject and yields the Id to match.
                    var freshElement = ReadObjectFromReaderAtStart(ref reader, elementType, elementMetadata, maxDepth, nestedDepth);
                    if (freshElement == null) continue;

                    // The Id comes from the freshly built instance, so it has already been
                    // converted to the element's Id type by the setter.
                    var newId = propInfo.ElementIdGetter?.Invoke(freshElement);
                    // Existing items with Id 1 and 2 and the JSON [{"Id":2,"Name":"b"},{"Id":5}]
                    // update item 2's Name in place and append a new item 5. Item 1 stays, since
                    // this merge never removes anything. A matched element is re-read from the
                    // copied reader, leaving the main reader untouched.
                    if (newId != null && !JsonUtilities.IsDefaultValue(newId, elementIdType) && existingById != null && existingById.TryGetValue(newId, out var existingItem))
                    {
                        // The existing instance stays in the list, so references held elsewhere
                        // see the update. Only the properties the JSON carries are written, as in
                        // the JsonElement path.
                        PopulateObjectMergeFromReader(ref elementStart, existingItem, elementMetadata, maxDepth, nestedDepth);
                    }
                    else
                    {
                        // Unmatched elements, including those whose Id is default, are appended as
                        // the freshly built instances.
                        existingList.Add(freshElement);
                    }
                }
                else
                {
                    // Primitive element in array (e.g. int[], string[])
                    var primitiveItem = ReadValueFromReader(ref reader, elementType, maxDepth, nestedDepth);
                    // Entries that are not objects are read as plain values and appended when not
                    // null.
                    if (primitiveItem != null) existingList.Add(primitiveItem);
                }
            }
        }
        finally
        {
            observable?.EndUpdate();
        }
    }


    /// <summary>
    /// Read primitive values (Null/True/False/Number/String) - avoids JsonElement overhead
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static object? ReadPrimitiveFromReader(ref Utf8JsonReader reader, Type targetType)
    {
        // Scalar counterpart of ReadValueFromReader with the same number and string dispatch;
        // objects, arrays and other tokens give null without moving the reader.
        var tokenType = reader.TokenType;

        if (tokenType == JsonTokenType.Null)
            return null;
        if (tokenType == JsonTokenType.True)
            return true;
        if (tokenType == JsonTokenType.False)
            return false;
        if (tokenType == JsonTokenType.Number)
            return ReadNumberFromReader(ref reader, targetType);
        if (tokenType == JsonTokenType.String)
            return ReadStringFromReader(ref reader, targetType);

        return null;
    }

    #endregion

    #region Validation

    /// <summary>
    /// Type-aware JSON validation - ensures JSON matches expected type structure.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void ValidateJson(string json, in Type targetType)
    {
        // Quick double-serialization check
        if (json.Length >= 2)
        {
            var first = json[0];
            // A string literal whose inside holds escaped quotes together with a brace or bracket
            // is treated as JSON serialized twice, e.g. an object's text wrapped in quotes again,
            // and is rejected.
            if (first == '"' && json[json.Length - 1] == '"')
            {
                var innerContent = json.AsSpan(1, json.Length - 2);
                // Both conditions are needed: escaped quotes alone occur in ordinary strings, and
                // braces alone occur in plain text.
                if (innerContent.Contains("\\\"", StringComparison.Ordinal) &&
                    (innerContent.Contains("{", StringComparison.Ordinal) ||
                     innerContent.Contains("[", StringComparison.Ordinal)))
                {
                    throw new AcJsonDeserializationException(
                        "Detected double-serialized JSON string. " +
                        $"Target type: {targetType.Name}.",
                        json: json,
                        targetType: targetType);
                }
            }

            // Type-based JSON structure validation
            var isJsonArray = first == '[';
            // Only the first character is examined, so JSON with leading whitespace passes the
            // structure checks unchecked.
            var isJsonObject = first == '{';

            if (isJsonArray)
            {
                // An array is accepted for arrays, generic collections, dictionaries and object;
                // any other target fails here, before any parsing.
                var isGenericCollection = targetType.IsArray || JsonUtilities.IsGenericCollectionType(targetType);
                var isDictionary = JsonUtilities.IsDictionaryType(targetType, out _, out _);

                if (!isGenericCollection && !isDictionary && targetType != typeof(object))
                {
                    throw new AcJsonDeserializationException(
                        $"JSON is an array but target type '{targetType.Name}' is not a collection type.",
                        json: json,
                        targetType: targetType);
                }
            }
            else if (isJsonObject)
            {
                var isTargetCollection = targetType.IsArray || JsonUtilities.IsGenericCollectionType(targetType);
                var isTargetDictionary = JsonUtilities.IsDictionaryType(targetType, out _, out _);

                // An object is refused only for collection targets that are not dictionaries; any
                // other type may receive it.
                if (isTargetCollection && !isTargetDictionary)
                {
                    throw new AcJsonDeserializationException(
                        $"JSON is an object but target type '{targetType.Name}' is a collection type (not dictionary).",
                        json: json,
                        targetType: targetType);
                }
            }
        }
    }

    #endregion

    #region Value Reading (JsonDocument-based, used by $ref/$id path)

    /// <summary>
    /// Core deserialization from JsonElement - zero allocations for reading.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static object? ReadValue(in JsonElement element, in Type targetType, DeserializationContext context, int depth)
    {
        // Reference-handling counterpart of ReadValueFromReader: dispatch by the parsed element
        // kind, with objects and arrays able to return DeferredReference markers.
        var valueKind = element.ValueKind;

        // Handle JSON value kinds
        if (valueKind == JsonValueKind.Object)
        {
            return ReadObject(in element, in targetType, context, depth);
        }
        if (valueKind == JsonValueKind.Array)
        {
            return ReadArray(in element, in targetType, context, depth);
        }
        // Undefined appears only for a default JsonElement and is treated like null.
        if (valueKind == JsonValueKind.Null || valueKind == JsonValueKind.Undefined)
        {
            return null;
        }

        // Primitive values - delegate partially to generic handling
        return ReadPrimitive(in element, in targetType, valueKind);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static object? ReadObject(in JsonElement element, in Type targetType, DeserializationContext context, int depth)
    {
        // Check for reference ($ref)
        if (element.TryGetProperty(RefPropertyUtf8, out var refElement))
        {
            // The $ref check comes first, so an object holding $ref always counts as a reference
            // and its other properties are ignored. A $ref holding a number rather than a string
            // makes GetString throw InvalidOperationException, which the entry points do not wrap.
            var refId = refElement.GetString();
            // A reference to an $id read earlier returns that same instance. A forward reference
            // returns a DeferredReference that the property readers record for ResolveReferences.
            // The depth limit below comes after this check, so references resolve at any depth.
            if (context.TryGetReferencedObject(refId!, out var referencedObj))
            {
                return referencedObj;
            }
            // Return deferred resolution marker
            return new DeferredReference(refId!, targetType);
        }

        // Depth protection
        if (depth > context.MaxDepth)
        {
            // Too deep - return null to be safe
            return null;
        }

        // Check for dictionary (explicit API - no implicit fallback)
        if (JsonUtilities.IsDictionaryType(targetType, out var keyType, out var valueType))
        {
            // Past the depth check, dictionaries are read as plain maps, and a $id on them is not
            // registered.
            return ReadDictionary(in element, in keyType, in valueType, context, depth);
        }

        // Objects beyond MaxDepth have already returned null above; nothing needs skipping, since
        // the document is fully parsed.
        var metadata = GetTypeMetadata(targetType);
        var instance = metadata.CompiledConstructor?.Invoke();

        if (instance is null)
        {
            // Fallback for types without parameterless Ctor (e.g. records with only init or no ctor)
            try
            {
                // The fallback covers structs, which get a boxed default, and any other type
                // Activator can build without arguments.
                instance = Activator.CreateInstance(targetType);
            }
            catch (MissingMethodException ex)
            {
                throw new AcJsonDeserializationException(
                    $"Cannot deserialize type '{targetType.FullName}' because it does not have a parameterless constructor.",
                    json: null,
                    targetType: targetType,
                    innerException: ex);
            }
        }

        if (instance is null) return null;

        // Register for circular references
        if (element.TryGetProperty(IdPropertyUtf8, out var idElement))
        {
            // Registering before the properties are read lets a descendant's $ref back to this
            // object resolve at once to the instance being filled, as in
            // {"$id":"1","Child":{"Parent":{"$ref":"1"}}}.
            context.RegisterObject(idElement.GetString()!, instance);
        }

        // Populate properties
        PopulateObjectInternal(in element, instance, metadata, context, depth);

        // The instance is returned even when some of its properties still wait for deferred
        // references.
        return instance;
    }

    /// <summary>
    /// Populates object properties from JSON element.
    /// </summary>
    private static void PopulateObjectInternal(in JsonElement element, object target,
        DeserializeTypeMetadata metadata, DeserializationContext context, int depth)
    {
        // Uses the case-insensitive name map, because JsonProperty.Name is already a UTF-16
        // string.
        var properties = metadata.PropertySettersFrozen;
        var nestedDepth = depth + 1;

        foreach (var property in element.EnumerateObject())
        {
            // Names starting with $, such as $id, are metadata and never matched to properties.
            var propName = property.Name;

            // Skip JSON metadata properties
            if (propName.Length > 0 && propName[0] == '$') continue;

            // Unknown properties are ignored without error.
            if (!properties.TryGetValue(propName, out var propInfo)) continue;

            // NOTE: System.Text.Json JsonProperty.Name always materializes a UTF-16 string.
            // UTF-8 matching is done at Utf8JsonReader level (PopulateObjectMergeFromReader / MergeIIdCollectionFromReader).
            // This path handles JsonElement-based ReferenceHandling/populate flows.

            var propValue = ReadValue(property.Value, in propInfo.PropertyType, context, nestedDepth);

            // Handle deferred references
            if (propValue is DeferredReference deferredRef)
            {
                // The target and property are recorded and set in ResolveReferences; if the $id
                // never appears, the property keeps its value.
                context.AddPropertyToResolve(target, propInfo, deferredRef.RefId);
            }
            else
            {
                // Use compiled setter instead of reflection
                propInfo.SetValue(target, propValue);
            }
        }
    }

    /// <summary>
    /// Populates object with merge logic: preserves nested objects, merges IIdCollections by Id.
    /// </summary>
    private static void PopulateObjectInternalMerge(in JsonElement element, object target,
        DeserializeTypeMetadata metadata, DeserializationContext context, int depth)
    {
        // Merge counterpart of PopulateObjectInternal; it differs in keeping existing nested
        // objects and merging Id collections.
        var properties = metadata.PropertySettersFrozen;
        var nestedDepth = depth + 1;
        // Computed once for this object, as in the reader-based merge: past the limit, scalars are
        // still written and containers are skipped.
        var isDepthExceeded = nestedDepth > context.MaxDepth;

        foreach (var property in element.EnumerateObject())
        {
            var propName = property.Name;

            // Skip JSON metadata properties
            if (propName.Length > 0 && propName[0] == '$') continue;

            if (!properties.TryGetValue(propName, out var propInfo)) continue;

            // The element is copied into a local so it can be passed by in to the helpers below.
            var value = property.Value;
            var valueKind = value.ValueKind;

            if (!isDepthExceeded)
            {
                // --- IIdCollection merge ---
                // Instead of replacing the collection, merge incoming items into existing ones by Id.
                if (propInfo.IsIIdCollection && valueKind == JsonValueKind.Array)
                {
                    var existingCollection = propInfo.GetValue(target);
                    if (existingCollection != null)
                    {
                        // The current depth is passed unchanged, since MergeIIdCollection adds one
                        // level itself.
                        MergeIIdCollection(in value, existingCollection, propInfo, context, depth);
                        continue;
                    }
                }

                // --- Nested non-collection object: merge instead of replace ---
                if (valueKind == JsonValueKind.Object)
                {
                    // A nested $ref replaces the property with the referenced object, now or
                    // during ResolveReferences, instead of merging into the existing value.
                    if (value.TryGetProperty(RefPropertyUtf8, out _))
                    {
                        // $ref case - resolved via normal value reading
                        var refValue = ReadValue(in value, in propInfo.PropertyType, context, nestedDepth);
                        if (refValue is DeferredReference refDeferred)
                            context.AddPropertyToResolve(target, propInfo, refDeferred.RefId);
                        else
                            propInfo.SetValue(target, refValue);
                        continue;
                    }

                    // Only non-primitive, non-string, non-dictionary properties merge in place;
                    // dictionaries and objects without a current instance are replaced by the
                    // generic read.
                    if (!propInfo.PropertyType.IsPrimitive && propInfo.PropertyType != StringType && !JsonUtilities.IsDictionaryType(propInfo.PropertyType, out _, out _))
                    {
                        var existingNestedValue = propInfo.GetValue(target);
                        if (existingNestedValue != null)
                        {
                            // Deserialize nested object INTO existing instance (don't replace)
                            var nestedMetadata = GetTypeMetadata(propInfo.PropertyType);
                            // The nested object keeps its identity, and properties missing from
                            // the JSON stay as they are.
                            PopulateObjectInternalMerge(in value, existingNestedValue, nestedMetadata, context, nestedDepth);
                            continue;
                        }
                    }
                }
            }
            else
            {
                // Depth exceeded: skip nested, only set primitives
                if (valueKind != JsonValueKind.Object && valueKind != JsonValueKind.Array)
                {
                    // ReadPrimitive yields only scalars, never a DeferredReference, so its result
                    // is assigned directly.
                    var primitiveValue = ReadPrimitive(in value, in propInfo.PropertyType, valueKind);
                    propInfo.SetValue(target, primitiveValue);
                }
                // Objects and arrays beyond the depth limit leave the property unchanged.
                continue;
            }

            // --- Generic property (string, scalar, enum, datetime, guid, object without existing instance) ---
            var propValue = ReadValue(in value, in propInfo.PropertyType, context, nestedDepth);

            // Generic reads can still meet a $ref deeper inside, so the deferred case is checked
            // here as well.
            if (propValue is DeferredReference deferredRef)
            {
                context.AddPropertyToResolve(target, propInfo, deferredRef.RefId);
            }
            else
            {
                propInfo.SetValue(target, propValue);
            }
        }
    }

    /// <summary>
    /// Populates a list from JSON array (existing items are cleared).
    /// </summary>
    private static void PopulateList(in JsonElement arrayElement, IList targetList,
        in Type listType, DeserializationContext context, int depth)
    {
        // Beyond the depth limit the call returns before clearing, so the list keeps its old
        // contents.
        if (depth > context.MaxDepth) return;

        // The element type comes from the declared list type, not from the items already in the
        // list.
        var elementType = JsonUtilities.GetCollectionElementType(listType);
        if (elementType == null) return;

        // BeginUpdate/EndUpdate batching via IAcObservableCollection
        var observable = targetList as IAcObservableCollection;
        observable?.BeginUpdate();

        try
        {
            // Clearing happens inside the batch, so the clear and the refill form one update.
            targetList.Clear();

            var nestedDepth = depth + 1;
            foreach (var item in arrayElement.EnumerateArray())
            {
                // Null results are not added, so JSON null entries are dropped.
                var deserialized = ReadValue(in item, in elementType, context, nestedDepth);
                if (deserialized != null)
                {
                    targetList.Add(deserialized);
                }
            }
        }
        finally
        {
            observable?.EndUpdate();
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static object? ReadArray(in JsonElement element, in Type targetType, DeserializationContext context, int depth)
    {
        // Beyond the depth limit the property receives null.
        if (depth > context.MaxDepth) return null;

        // Without a known element type the value becomes null.
        var elementType = JsonUtilities.GetCollectionElementType(targetType);
        if (elementType == null) return null;

        var nestedDepth = depth + 1;

        // Handle array types
        if (targetType.IsArray)
        {
            // For arrays, we need to collect elements first then create the array
            var listFactory = JsonUtilities.GetOrCreateListFactory(elementType);
            var tempList = listFactory();

            // Here null elements are added as well, so [1,null] yields a two-element int?[].
            foreach (var item in element.EnumerateArray())
                tempList.Add(ReadValue(in item, in elementType, context, nestedDepth));
            var array = Array.CreateInstance(elementType, tempList.Count);
            tempList.CopyTo(array, 0);
            return array;
        }

        // Handle generic collections (List<T>, HashSet<T>, etc.)
        IList? list = null;

        // Creation is tried on the exact type first. Interfaces, abstract types and types without
        // a parameterless constructor throw, and the bare catch sends them, along with any other
        // constructor exception, to the List fallback.
        try
        {
            // Try to create the exact collection type
            var instance = Activator.CreateInstance(targetType);
            // An instance that is not an IList, such as a set type, is also dropped in favour of
            // the fallback list.
            if (instance is IList l)
            {
                list = l;
            }
        }
        catch
        {
            // Ignore and fallback
        }

        // Fallback to List<T>
        if (list == null)
        {
            var listFactory = JsonUtilities.GetOrCreateListFactory(elementType);
            list = listFactory();
        }

        // Direct populate - no intermediate temp list, no double copy.
        // BeginUpdate/EndUpdate batching for observable collections.
        var observable = list as IAcObservableCollection;
        // Elements are added straight into the final collection when it is an IList, so observable
        // collections get one batched update.
        observable?.BeginUpdate();

        try
        {
            foreach (var item in element.EnumerateArray())
                list.Add(ReadValue(in item, in elementType, context, nestedDepth));
        }
        finally
        {
            observable?.EndUpdate();
        }

        // A fallback list that does not fit the requested type is passed to a constructor of that
        // type as its only argument.
        return targetType.IsInstanceOfType(list) ? list : Activator.CreateInstance(targetType, list);
    }

    private static void MergeIIdCollection(in JsonElement arrayElement, object existingCollection,
        PropertySetterInfo propInfo, DeserializationContext context, int depth)
    {
        // The same non-null assertions as in the reader-based merge, relying on the caller's
        // IsIIdCollection check.
        var elementType = propInfo.ElementType!;
        var elementIdGetter = propInfo.ElementIdGetter!;
        var elementIdType = propInfo.ElementIdType!;

        var existingList = (IList)existingCollection;
        var existingCount = existingList.Count;

        // BeginUpdate/EndUpdate batching - suppresses CollectionChanged during merge
        var observable = existingList as IAcObservableCollection;
        observable?.BeginUpdate();

        try
        {
            // Build lookup by Id for existing items
            Dictionary<object, object>? existingById = null;
            // An empty collection skips the lookup, and every incoming object becomes a new item.
            if (existingCount > 0)
            {
                existingById = new Dictionary<object, object>(existingCount);
                for (var i = 0; i < existingCount; i++)
                {
                    var item = existingList[i];
                    if (item == null) continue;
                    var id = elementIdGetter(item);
                    if (id != null && !JsonUtilities.IsDefaultValue(id, elementIdType))
                    {
                        // Items with a null or default Id are left out, so they can never be
                        // matched and updated.
                        existingById[id] = item; // overwrites on duplicate (latest wins)
                    }
                }
            }

            // Process incoming array items
            var nestedDepth = depth + 1;
            foreach (var arrayItem in arrayElement.EnumerateArray())
            {
                // Entries that are not objects are ignored on this path.
                if (arrayItem.ValueKind != JsonValueKind.Object) continue;

                // Extract Id from incoming JSON item
                object? incomingId = null;
                // The Id is found by the exact, case-sensitive name "Id" and read as
                // ElementIdType. So an int Id of 7 becomes a boxed int 7 and matches an existing
                // item whose getter returns 7.
                if (arrayItem.TryGetProperty("Id", out var idElem))
                    incomingId = ReadPrimitive(in idElem, in elementIdType, idElem.ValueKind);

                // Match by Id and populate in place
                if (incomingId != null && !JsonUtilities.IsDefaultValue(incomingId, elementIdType) && existingById != null &&
                    existingById.TryGetValue(incomingId, out var existingItem))
                {
                    // The element's properties are merged into the matched instance, so references
                    // to it held elsewhere see the update.
                    var elemMetadata = GetTypeMetadata(elementType);
                    PopulateObjectInternalMerge(in arrayItem, existingItem, elemMetadata, context, nestedDepth);
                }
                else
                {
                    // New item: create and add
                    var newItem = ReadValue(in arrayItem, in elementType, context, nestedDepth);
                    // Unmatched or Id-less objects are built normally and appended; nothing is
                    // removed from the existing list.
                    if (newItem != null) existingList.Add(newItem);
                }
            }
        }
        finally
        {
            observable?.EndUpdate();
        }
    }

    private static object ReadDictionary(in JsonElement element, in Type keyType, in Type valueType,
        DeserializationContext context, int depth)
    {
        // As in the reader path, the result is always the closed DictionaryGenericType, filled
        // through IDictionary.
        var dictType = DictionaryGenericType.MakeGenericType(keyType, valueType);
        var dict = (System.Collections.IDictionary)Activator.CreateInstance(dictType)!;
        var nestedDepth = depth + 1;

        foreach (var prop in element.EnumerateObject())
        {
            var propName = prop.Name;
            // Keys starting with $ are treated as metadata and never reach the dictionary.
            if (propName.Length > 0 && propName[0] == '$') continue; // Skip metadata

            // Parse key
            object key;
            // Keys convert as in ReadDictionaryFromReader, so "7" becomes 7 for an int key and
            // enum keys are parsed by name.
            if (keyType == StringType) key = propName;
            else if (keyType == IntType) key = int.Parse(propName, CultureInfo.InvariantCulture);
            else if (keyType == LongType) key = long.Parse(propName, CultureInfo.InvariantCulture);
            else if (keyType == GuidType) key = Guid.Parse(propName);
            else if (keyType.IsEnum) key = Enum.Parse(keyType, propName);
            else key = Convert.ChangeType(propName, keyType, CultureInfo.InvariantCulture);

            // Values may themselves be objects with $id or $ref, read through the same context.
            var value = ReadValue(prop.Value, in valueType, context, nestedDepth);
            dict.Add(key, value);
        }

        return dict;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static object? ReadPrimitive(in JsonElement element, in Type targetType, JsonValueKind valueKind)
    {
        // Nullable is stripped so int? and int share one dispatch.
        var underlying = Nullable.GetUnderlyingType(targetType) ?? targetType;

        if (valueKind == JsonValueKind.Number)
        {
            // Use direct type-specific methods
            var typeCode = Type.GetTypeCode(underlying);

            // Same TypeCode dispatch as the reader paths; an int-backed enum takes the Int32 arm.
            return typeCode switch
            {
                TypeCode.Int32 => element.GetInt32(),
                TypeCode.Int64 => element.GetInt64(),
                TypeCode.Double => element.GetDouble(),
                TypeCode.Decimal => element.GetDecimal(),
                TypeCode.Single => element.GetSingle(),
                TypeCode.Byte => element.GetByte(),
                TypeCode.Int16 => element.GetInt16(),
                TypeCode.UInt16 => element.GetUInt16(),
                TypeCode.UInt32 => element.GetUInt32(),
                TypeCode.UInt64 => element.GetUInt64(),
                TypeCode.SByte => element.GetSByte(),
                _ => underlying.IsEnum ? Enum.ToObject(underlying, element.GetInt32()) : element.GetDouble()
            };
        }

        if (valueKind == JsonValueKind.String)
        {
            if (underlying == StringType)
                return element.GetString();
            if (underlying == DateTimeType)
                return element.GetDateTime();
            if (underlying == GuidType)
                return element.GetGuid();
            if (underlying == DateTimeOffsetType)
                return element.GetDateTimeOffset();
            // A string kind always has a non-null string, so the TimeSpan and enum parses receive
            // text.
            if (underlying == TimeSpanType)
                return TimeSpan.Parse(element.GetString()!, CultureInfo.InvariantCulture);
            if (underlying.IsEnum)
                return Enum.Parse(underlying, element.GetString()!);

            // Strings aimed at any other type give null on this path.
            return null;
        }

        // Booleans are boxed regardless of the target type; the setter's cast decides whether they
        // fit.
        if (valueKind == JsonValueKind.True) return true;
        if (valueKind == JsonValueKind.False) return false;

        return null;
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// Attempts fast-path deserialization for primitive types.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool TryDeserializePrimitiveFast(string json, in Type targetType, out object? result)
    {
        // Works on raw text rather than JSON tokens. Each arm either parses the text directly or,
        // for quoted input, unwraps the string with a small JsonDocument.
        var underlying = Nullable.GetUnderlyingType(targetType) ?? targetType;

        if (underlying.IsEnum)
        {
            // Quoted enum text is parsed by member name; unquoted text must be an integer.
            if (json.Length > 0 && json[0] == '"')
            {
                using var doc = JsonDocument.Parse(json);
                result = Enum.Parse(underlying, doc.RootElement.GetString()!);
            }
            else
            {
                // The number is parsed as int for any enum, e.g. "2" gives the value 2 even if no
                // member declares it; text outside the int range throws OverflowException.
                result = Enum.ToObject(underlying, int.Parse(json, CultureInfo.InvariantCulture));
            }
            return true;
        }

        var typeCode = Type.GetTypeCode(underlying);

        switch (typeCode)
        {
            case TypeCode.Int32:
                // Number parsing uses the invariant culture, so "1.5" always uses a dot as the
                // decimal separator; a fraction sent to an int target throws FormatException.
                result = int.Parse(json, CultureInfo.InvariantCulture);
                return true;
            case TypeCode.Int64:
                result = long.Parse(json, CultureInfo.InvariantCulture);
                return true;
            case TypeCode.Boolean:
                // Any text other than exactly true gives false, "True" and "1" included.
                result = json == "true";
                return true;
            case TypeCode.Double:
                result = double.Parse(json, CultureInfo.InvariantCulture);
                return true;
            case TypeCode.Decimal:
                result = decimal.Parse(json, CultureInfo.InvariantCulture);
                return true;
            case TypeCode.Single:
                result = float.Parse(json, CultureInfo.InvariantCulture);
                return true;
            case TypeCode.String:
                // Unquoted text is returned as it stands, so 123 read as a string gives "123", and
                // the raw text of an object or array is returned unchanged.
                if (json.Length == 0 || json[0] != '"')
                {
                    result = json;
                    return true;
                }
                // Quoted text is unescaped by the document, so escape sequences inside the string
                // are decoded.
                using (var stringDoc = JsonDocument.Parse(json))
                {
                    result = stringDoc.RootElement.GetString();
                    return true;
                }
            case TypeCode.DateTime:
                if (json.Length == 0 || json[0] != '"')
                {
                    // RoundtripKind keeps the kind the text implies, e.g. a trailing Z gives a UTC
                    // DateTime.
                    result = DateTime.Parse(json, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                    return true;
                }
                using (var dtDoc = JsonDocument.Parse(json))
                {
                    result = dtDoc.RootElement.GetDateTime();
                    return true;
                }
            case TypeCode.Byte:
                result = byte.Parse(json, CultureInfo.InvariantCulture);
                return true;
            case TypeCode.Int16:
                result = short.Parse(json, CultureInfo.InvariantCulture);
                return true;
            case TypeCode.UInt16:
                result = ushort.Parse(json, CultureInfo.InvariantCulture);
                return true;
            case TypeCode.UInt32:
                result = uint.Parse(json, CultureInfo.InvariantCulture);
                return true;
            case TypeCode.UInt64:
                result = ulong.Parse(json, CultureInfo.InvariantCulture);
                return true;
            case TypeCode.SByte:
                result = sbyte.Parse(json, CultureInfo.InvariantCulture);
                return true;
            case TypeCode.Char:
                {
                    if (json.Length == 0 || json[0] != '"')
                    {
                        // Unquoted input gives its first character, whatever follows it.
                        result = json.Length > 0 ? json[0] : '\0';
                        return true;
                    }
                    using var charDoc = JsonDocument.Parse(json);
                    var charStr = charDoc.RootElement.GetString();
                    // A quoted empty string gives '\0'; longer strings keep only their first
                    // character.
                    result = charStr?.Length > 0 ? charStr[0] : '\0';
                    return true;
                }
        }

        if (underlying == GuidType)
        {
            if (json.Length == 0 || json[0] != '"')
            {
                // Unquoted Guid text goes straight to Guid.Parse, which accepts its usual formats.
                result = Guid.Parse(json);
                return true;
            }
            using var guidDoc = JsonDocument.Parse(json);
            result = guidDoc.RootElement.GetGuid();
            return true;
        }
        if (underlying == DateTimeOffsetType)
        {
            if (json.Length == 0 || json[0] != '"')
            {
                result = DateTimeOffset.Parse(json, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                return true;
            }
            using var dto = JsonDocument.Parse(json);
            result = dto.RootElement.GetDateTimeOffset();
            return true;
        }
        if (underlying == TimeSpanType)
        {
            if (json.Length == 0 || json[0] != '"')
            {
                // Unquoted TimeSpan text is parsed with the invariant culture, as for quoted text.
                result = TimeSpan.Parse(json, CultureInfo.InvariantCulture);
                return true;
            }
            using var doc = JsonDocument.Parse(json);
            result = TimeSpan.Parse(doc.RootElement.GetString()!, CultureInfo.InvariantCulture);
            return true;
        }

        // Every other type, objects and collections included, returns false so the caller parses
        // normally.
        result = null;
        return false;
    }

    /// <summary>
    /// Gets cached type metadata for O(1) lookups.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static DeserializeTypeMetadata GetTypeMetadata(in Type type) => TypeMetadataCache.GetOrAdd(type, static t => new DeserializeTypeMetadata(t));

    #endregion

    #region Reference Handling Types

    /// <summary>
    /// Placeholder for deferred reference resolution.
    /// </summary>
    private sealed class DeferredReference(string refId, Type targetType)
    {
        /// <summary>
        /// The $ref value that the deferred property waits for.
        /// </summary>
        public string RefId { get; } = refId;
        public Type TargetType { get; } = targetType;
    }

    /// <summary>
    /// Deferred property resolution tracking - readonly struct for immutable record.
    /// </summary>
    private readonly struct PropertyToResolve(object target, AcJsonDeserializer.PropertySetterInfo property, string refId)
    {
        /// <summary>
        /// The object whose property is filled once the $ref resolves.
        /// </summary>
        public readonly object Target = target;
        public readonly AcJsonDeserializer.PropertySetterInfo Property = property;
        public readonly string RefId = refId;
    }

    /// <summary>
    /// Context for reference handling during deserialization ($id / $ref support).
    /// Pool-friendly: fields are Clear()-able and reusable across calls.
    /// </summary>
    private sealed class DeserializationContext
    {
        /// <summary>
        /// Created on the first registration, so a document without any $id never allocates the
        /// map.
        /// </summary>
        private Dictionary<string, object>? _idToObject;
        /// <summary>
        /// Created on the first deferred reference and cleared, not dropped, when the context goes
        /// back to the pool.
        /// </summary>
        private List<PropertyToResolve>? _propertiesToResolve;

        /// <summary>IIdCollection merge mode: existing items updated by Id instead of being cleared.
        /// Set by the Populate path.</summary>
        public bool IsMergeMode { get; set; }

        /// <summary>
        /// Copied from the options on each Reset; RegisterObject checks it before storing anything.
        /// </summary>
        public bool UseReferenceHandling { get; private set; }
        public byte MaxDepth { get; private set; }

        public DeserializationContext(in AcJsonSerializerOptions options)
        {
            Reset(in options);
        }

        /// <summary>
        /// Pool-friendly reset - updates options and MaxDepth without reallocating dictionaries.
        /// </summary>
        public void Reset(in AcJsonSerializerOptions options)
        {
            // Only option-derived state is refreshed here; Clear in the pool's Return empties the
            // collections.
            UseReferenceHandling = options.UseReferenceHandling;
            MaxDepth = options.MaxDepth;
            IsMergeMode = false;
            // Dictionaries are NOT cleared here - Clear() must be called separately
            // before returning to pool to avoid keeping stale references
        }

        /// <summary>
        /// Clears runtime state (dictionaries) - must be called before returning to pool.
        /// </summary>
        public void Clear()
        {
            // Both collections keep their capacity, so a reused context does not reallocate them
            // for the next call.
            _idToObject?.Clear();
            _propertiesToResolve?.Clear();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RegisterObject(string id, object obj)
        {
            // Every context is taken on a reference-handling path, so this check passes for the
            // callers in this class.
            if (!UseReferenceHandling) return;
            _idToObject ??= new Dictionary<string, object>(capacity: 8, StringComparer.Ordinal);
            // A repeated $id overwrites the earlier entry, so later references see the last object
            // registered under it.
            _idToObject[id] = obj;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool TryGetReferencedObject(string id, out object? obj)
        {
            // With no $id registered yet, every lookup misses and the caller defers the reference.
            if (_idToObject != null)
                return _idToObject.TryGetValue(id, out obj);
            obj = null;
            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void AddPropertyToResolve(object target, AcJsonDeserializer.PropertySetterInfo property,
            string refId)
        {
            // Entries are resolved in the order they were added; a property deferred twice ends
            // with the later reference's object.
            _propertiesToResolve ??= new List<PropertyToResolve>(capacity: 4);
            _propertiesToResolve.Add(new PropertyToResolve(target, property, refId));
        }

        /// <summary>
        /// Resolves all deferred references.
        /// </summary>
        public void ResolveReferences()
        {
            // Nothing happens when no reference was deferred; with no $id registered at all, the
            // pending properties stay as they are.
            if (_propertiesToResolve == null || _idToObject == null) return;

            // Use Span to avoid struct copies during iteration
            var span = CollectionsMarshal.AsSpan(_propertiesToResolve);
            // The span reads the list's backing array in place, which holds as long as nothing is
            // added during the loop; SetValue adds nothing.
            for (int i = 0; i < span.Length; i++)
            {
                ref var item = ref span[i];
                // A $ref with no matching $id leaves its property unchanged and raises no error.
                if (_idToObject.TryGetValue(item.RefId, out var resolvedObj))
                {
                    item.Property.SetValue(item.Target, resolvedObj);
                }
            }
        }
    }

    #endregion
}
