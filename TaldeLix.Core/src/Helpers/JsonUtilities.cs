using System.Buffers;
using System.Collections;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using TaldeLix.Core.Interfaces;
using TaldeLix.Core.Serializers.Binaries;

namespace TaldeLix.Core.Helpers;

/// <summary>
/// Type checks and buffers shared by the JSON, binary and TOON serializers. Results that depend
/// only on a type are cached per type.
/// </summary>
public static class JsonUtilities
{
    public static readonly Type StringType = typeof(string);
    public static readonly Type IntType = typeof(int);
    public static readonly Type LongType = typeof(long);
    public static readonly Type FloatType = typeof(float);
    public static readonly Type DoubleType = typeof(double);
    public static readonly Type DecimalType = typeof(decimal);
    public static readonly Type BoolType = typeof(bool);
    public static readonly Type DateTimeType = typeof(DateTime);
    public static readonly Type DateTimeOffsetType = typeof(DateTimeOffset);
    public static readonly Type TimeSpanType = typeof(TimeSpan);
    public static readonly Type GuidType = typeof(Guid);
    public static readonly Type DictionaryGenericType = typeof(Dictionary<,>);

    private static readonly ConcurrentDictionary<Type, IdTypeInfo> IdInfoCache = new();
    private static readonly ConcurrentDictionary<Type, Func<IList>> ListFactoryCache = new();
    private static readonly ConcurrentDictionary<Type, bool> PrimitiveCache = new();
    private static readonly ConcurrentDictionary<Type, object?> DefaultValueCache = new();
    private static readonly ConcurrentDictionary<PropertyInfo, bool> JsonIgnoreCache = new();

    /// <summary>
    /// A type has an Id when it implements IId&lt;T&gt;; IdType is then T.
    /// </summary>
    public static IdTypeInfo GetIdInfo(in Type type) => IdInfoCache.GetOrAdd(type, static t =>
    {
        var idInterface = t.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IId<>));
        return idInterface == null ? new IdTypeInfo(false, null) : new IdTypeInfo(true, idInterface.GetGenericArguments()[0]);
    });

    /// <summary>
    /// Null for string, which is not taken as a collection of char.
    /// </summary>
    public static Type? GetCollectionElementType(in Type type) => type == StringType ? null : AcBinarySerializer.GetCollectionElementType(type);

    /// <summary>
    /// Returns a cached factory of List&lt;elementType&gt;.
    /// </summary>
    public static Func<IList> GetOrCreateListFactory(in Type elementType) => ListFactoryCache.GetOrAdd(elementType, static t =>
        Expression.Lambda<Func<IList>>(Expression.New(typeof(List<>).MakeGenericType(t))).Compile());

    /// <summary>
    /// Encodes the text into a pooled buffer; pass the buffer to ReturnUtf8Buffer when done.
    /// </summary>
    public static (byte[] Buffer, int Length) GetUtf8Bytes(string text)
    {
        var buffer = ArrayPool<byte>.Shared.Rent(Encoding.UTF8.GetMaxByteCount(text.Length));
        return (buffer, Encoding.UTF8.GetBytes(text, 0, text.Length, buffer, 0));
    }

    public static void ReturnUtf8Buffer(byte[] buffer) => ArrayPool<byte>.Shared.Return(buffer);

    /// <summary>
    /// True for null and for the default of a value type, such as 0 or Guid.Empty.
    /// </summary>
    public static bool IsDefaultValue(in object? value, in Type? type)
    {
        if (value == null) return true;

        var valueType = type ?? value.GetType();
        if (!valueType.IsValueType) return false;

        return value.Equals(DefaultValueCache.GetOrAdd(valueType, static t => Activator.CreateInstance(t)));
    }

    /// <summary>
    /// Arrays and every IEnumerable&lt;T&gt; other than string.
    /// </summary>
    public static bool IsGenericCollectionType(Type type)
    {
        if (type == StringType) return false;
        if (type.IsArray) return true;
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>)) return true;

        return type.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
    }

    public static bool IsDictionaryType(in Type type, out Type? keyType, out Type? valueType)
    {
        var dictionaryInterface = IsDictionaryInterface(type) ? type : type.GetInterfaces().FirstOrDefault(IsDictionaryInterface);

        if (dictionaryInterface == null)
        {
            keyType = valueType = null;
            return false;
        }

        var args = dictionaryInterface.GetGenericArguments();
        keyType = args[0];
        valueType = args[1];
        return true;

        static bool IsDictionaryInterface(Type t) => t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(IDictionary<,>) || t.GetGenericTypeDefinition() == typeof(IReadOnlyDictionary<,>));
    }

    /// <summary>
    /// A collection, not a dictionary, whose elements are primitives or strings.
    /// </summary>
    public static bool IsPrimitiveElementCollection(in Type type)
    {
        if (!IsGenericCollectionType(type) || IsDictionaryType(type, out _, out _)) return false;

        var elementType = GetCollectionElementType(type);
        return elementType != null && IsPrimitiveOrStringFast(elementType);
    }

    /// <summary>
    /// Primitives, enums, string, decimal, date and time types, Guid, and their nullable forms:
    /// the values written as one JSON token.
    /// </summary>
    public static bool IsPrimitiveOrString(Type type)
    {
        type = Nullable.GetUnderlyingType(type) ?? type;

        return type.IsPrimitive || type.IsEnum || type == StringType || type == DecimalType || type == DateTimeType ||
               type == DateTimeOffsetType || type == TimeSpanType || type == GuidType;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsPrimitiveOrStringFast(Type type)
    {
        if (type == StringType || type == IntType) return true;

        return PrimitiveCache.GetOrAdd(type, IsPrimitiveOrString);
    }

    public static bool NeedsEscaping(string value)
    {
        foreach (var c in value)
            if (c < 0x20 || c == '"' || c == '\\')
                return true;

        return false;
    }

    /// <summary>
    /// Appends the value escaped for a JSON string, without the quotes.
    /// </summary>
    public static void WriteEscapedString(StringBuilder sb, string value)
    {
        foreach (var c in value)
        {
            switch (c)
            {
                case '"': sb.Append("\\\""); break;
                case '\\': sb.Append("\\\\"); break;
                case '\n': sb.Append("\\n"); break;
                case '\r': sb.Append("\\r"); break;
                case '\t': sb.Append("\\t"); break;
                case '\b': sb.Append("\\b"); break;
                case '\f': sb.Append("\\f"); break;
                default:
                    if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                    else sb.Append(c);
                    break;
            }
        }
    }

    /// <summary>
    /// JSON that arrives as a string literal holding an object or array, such as "\"[1,2]\"", is
    /// unwrapped to that object or array; any other text is returned unchanged.
    /// </summary>
    public static string UnwrapJsonString(string json)
    {
        var trimmed = json.AsSpan().Trim();
        if (trimmed.Length < 2 || trimmed[0] != '"' || trimmed[^1] != '"') return json;

        var inner = System.Text.Json.JsonSerializer.Deserialize<string>(trimmed);
        var innerTrimmed = inner.AsSpan().TrimStart();

        return innerTrimmed.Length > 0 && innerTrimmed[0] is '[' or '{' ? inner! : json;
    }

    /// <summary>
    /// True when the property carries the Newtonsoft JsonIgnore attribute or an unconditional
    /// System.Text.Json one.
    /// </summary>
    public static bool HasJsonIgnoreAttribute(PropertyInfo property) => JsonIgnoreCache.GetOrAdd(property, static p =>
        p.IsDefined(typeof(Newtonsoft.Json.JsonIgnoreAttribute), true) ||
        p.GetCustomAttribute<System.Text.Json.Serialization.JsonIgnoreAttribute>(true) is { Condition: System.Text.Json.Serialization.JsonIgnoreCondition.Always });
}
