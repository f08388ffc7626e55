/*
 * Defines the message, attribute and helper types that carry requests and responses over SignalR.
 * Ids become JSON text through SignalRSerializationHelper, and post payloads travel as JSON text
 * that is parsed on first read. CreateResponseData turns a response payload into binary serializer
 * bytes or GZip-compressed JSON. SignalResponseDataMessage reverses this in GetResponseData: it
 * picks the path from DataSerializerType, decompresses at most once into a pooled buffer and
 * caches the decoded object, and an optional static logger receives type and byte-level
 * diagnostics for binary payloads. Request models are reused through a static object pool that
 * clears them on return and restamps them on Get.
 */
using TaldeLix.Core.Extensions;
using TaldeLix.Core.Serializers.Binaries;
using TaldeLix.Core.Serializers.Jsons;
using TaldeLix.Core.Interfaces;
using TaldeLix.Core.Compression;
using TaldeLix.Core.Enums;
using Microsoft.Extensions.ObjectPool;
using System.Buffers;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;

namespace TaldeLix.Services.SignalRs;

/// <summary>
/// Carries a list of ids, each already rendered as JSON text, so numbers, Guids and strings can
/// travel together as a list of strings.
/// </summary>
public class IdMessage
{
    /// <summary>
    /// Each entry is a JSON fragment: an int 42 is stored as 42, and a Guid as its quoted
    /// 36-character form.
    /// </summary>
    public List<string> Ids { get; private set; }

    public IdMessage() => Ids = new List<string>();

    public IdMessage(object[] ids)
    {
        // Capacity is set to the array length so the list never regrows while it fills.
        Ids = new List<string>(ids.Length);

        for (var i = 0; i < ids.Length; i++)
            Ids.Add(SignalRSerializationHelper.SerializePrimitiveToJson(ids[i]));
    }

    public IdMessage(object id)
    {
        Ids = new List<string>(1) { SignalRSerializationHelper.SerializePrimitiveToJson(id) };
    }

    public IdMessage(IEnumerable<Guid> ids)
    {
        // Reuses the input when it is already a Guid array, which avoids a copy; any other
        // sequence is enumerated once into an array.
        var idArray = ids as Guid[] ?? ids.ToArray();
        Ids = new List<string>(idArray.Length);

        for (var i = 0; i < idArray.Length; i++)
            Ids.Add(SignalRSerializationHelper.SerializeGuidToJson(idArray[i]));
    }

    /// <summary>
    /// Joins the entries with "; ", so two int ids 1 and 2 give "1; 2".
    /// </summary>
    public override string ToString() => string.Join("; ", Ids);
}

/// <summary>
/// Holds a post payload as JSON text. A message built with the parameterless constructor carries an
/// empty string until PostDataJson is set.
/// </summary>
public class SignalPostJsonMessage
{
    public string PostDataJson { get; set; } = "";
    public SignalPostJsonMessage() { }

    protected SignalPostJsonMessage(string postDataJson)
    => PostDataJson = postDataJson;
}

/// <summary>
/// Adds a typed view over PostDataJson. Only the JSON text is serialized, because both JSON
/// libraries are told to ignore the typed value and its backing field.
/// </summary>
public class SignalPostJsonDataMessage<TPostDataType> : SignalPostJsonMessage, ISignalPostMessage<TPostDataType>
{
    [Newtonsoft.Json.JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public TPostDataType PostData
    {
        // Parses PostDataJson on first read and keeps the result, so a change to PostDataJson is
        // not seen once a value has been cached.
        get => _postData ??= PostDataJson.JsonTo<TPostDataType>()!;
        private init
        {
            _postData = value;
            // Setting the value also writes its JSON, so both forms agree when the message is
            // built from an object.
            PostDataJson = _postData.ToJson();
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    private TPostDataType? _postData;

    public SignalPostJsonDataMessage() { }

    public SignalPostJsonDataMessage(TPostDataType postData)
    => PostData = postData;

    /// <summary>
    /// Builds the message from existing JSON text; parsing waits until PostData is first read.
    /// </summary>
    public SignalPostJsonDataMessage(string postDataJson) : base(postDataJson) { }
}

public class SignalPostMessage<TPostData> : ISignalPostMessage<TPostData>
{
    public TPostData PostData { get; set; }
}

public class SignalRequestByIdMessage : ISignalRequestMessage<Guid>
{
    public Guid Id { get; set; }
}

/// <summary>
/// Client response message with BinarySerializer support.
/// For Binary: fast type-aware ResponseData (tiny payloads).
/// For Json: GZip-compressed JSON data for reduced bandwidth.
/// </summary>
public sealed class SignalResponseDataMessage : ISignalResponseMessage, IDisposable
{
    public int MessageTag { get; set; }
    public SignalResponseStatus Status { get; set; }
    /// <summary>
    /// Selects the decode path in GetResponseData and GetDecompressedJsonSpan; any value other than
    /// Binary is treated as GZip-compressed JSON.
    /// </summary>
    public AcSerializerType DataSerializerType { get; set; }

    /// <summary>
    /// Response data:
    /// - Binary: raw BinarySerializer bytes
    /// - Json: GZip-compressed JSON string bytes
    /// </summary>
    public byte[] ResponseData { get; set; }

    /// <summary>
    /// Cached deserialized response data.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    private object? _cachedResponseData;

    /// <summary>
    /// Cached decompressed buffer (pooled).
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    private byte[]? _rentedDecompressedBuffer;

    /// <summary>
    /// Number of valid bytes at the start of the rented buffer; the rented array may be longer than
    /// the data.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    private int _decompressedLength;

    /// <summary>
    /// Optional diagnostic logger for deserialization issues. Set by application code.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public static Action<string>? DiagnosticLogger { get; set; }

    public SignalResponseDataMessage() { }

    public SignalResponseDataMessage(int messageTag, SignalResponseStatus status)
    {
        MessageTag = messageTag;
        Status = status;
    }

    /// <summary>
    /// Creates response message with serialized data.
    /// For Binary serializer: passes serializer options, never uses JSON.
    /// For Json serializer: GZip-compressed JSON.
    /// </summary>
    public SignalResponseDataMessage(int messageTag, SignalResponseStatus status, object? responseData, AcSerializerOptions serializerOptions)
        : this(messageTag, status)
    {
        // The type is recorded next to the data so the receiver knows which decoding path
        // ResponseData needs.
        DataSerializerType = serializerOptions.SerializerType;
        // CreateResponseData returns null for a null payload, so ResponseData can be null even
        // when a serializer type is set.
        ResponseData = SignalRSerializationHelper.CreateResponseData(responseData, serializerOptions);
    }

    /// <summary>
    /// Gets the response data deserialized based on serializer type.
    /// Caches the result for repeated calls.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public T? GetResponseData<T>()
    {
        // The cache holds one object whatever T is, so a later call with a different T casts the
        // first result to that type. A null result is not cached and is decoded again on the next
        // call.
        if (_cachedResponseData != null) return (T)_cachedResponseData;
        // Null data, as produced for a null payload, yields default(T).
        if (ResponseData == null) return default;

        // Binary payloads are decoded straight from ResponseData with no decompression step.
        if (DataSerializerType == AcSerializerType.Binary)
        {
                try
                {
                    // Diagnostics run before every binary decode whenever DiagnosticLogger is set,
                    // not only when a decode fails.
                    LogResponseDataDiagnostics<T>();
                    // The assignment inside the cast stores the decoded object in the cache before
                    // it is returned.
                    return (T)(_cachedResponseData = ResponseData.BinaryTo<T>());
                }
                catch (Exception ex)
                {
                    // The error is logged and then rethrown unchanged, so callers still see the
                    // original exception.
                    LogResponseDataError<T>(ex);
                    throw;
                }
            }

        // Json format (GZip compressed) - use pooled buffer
        EnsureDecompressed();
        // Parses straight from the decompressed bytes, so no intermediate JSON string is built;
        // the buffer stays held by this message after the call.
        var result = TaldeLix.Core.Serializers.Jsons.AcJsonDeserializer.Deserialize<T>(
            new ReadOnlySpan<byte>(_rentedDecompressedBuffer!, 0, _decompressedLength));
        // The JSON result is cached as well, so both the buffer and the object live as long as the
        // message.
        _cachedResponseData = result;
        return result;
    }

    /// <summary>
    /// Logs detailed diagnostic information for successful deserializations.
    /// </summary>
    private void LogResponseDataDiagnostics<T>()
    {
        // Returns at once when no logger is set, so the reflection below costs nothing in the
        // normal case.
        if (DiagnosticLogger == null || ResponseData == null) return;

        // Any failure while gathering diagnostics is reported to the logger and swallowed, so
        // logging never breaks a decode.
        try
        {
            var targetType = typeof(T);
            DiagnosticLogger.Invoke($"=== RESPONSE DATA DIAGNOSTICS (DESERIALIZE) ===");
            DiagnosticLogger.Invoke($"Target Type: {targetType.Name}");
            DiagnosticLogger.Invoke($"Target FullName: {targetType.FullName}");
            DiagnosticLogger.Invoke($"Target Namespace: {targetType.Namespace}");
            DiagnosticLogger.Invoke($"Target Assembly: {targetType.Assembly.GetName().Name} v{targetType.Assembly.GetName().Version}");
            DiagnosticLogger.Invoke($"Target AssemblyQualifiedName: {targetType.AssemblyQualifiedName}");
            DiagnosticLogger.Invoke($"Target Assembly Location: {targetType.Assembly.Location}");

            if (targetType.IsGenericType)
            {
                var genericArgs = targetType.GetGenericArguments();
                // Each generic argument is logged by FullName, which tells apart types that share
                // a short name but sit in different namespaces.
                DiagnosticLogger.Invoke($"Generic Arguments: [{string.Join(", ", genericArgs.Select(t => t.FullName))}]");

                // Log element type info for collections
                if (genericArgs.Length == 1)
                {
                    // A single generic argument is taken as the element type, so List<Order> logs
                    // the details of Order rather than those of the list.
                    var elementType = genericArgs[0];
                    DiagnosticLogger.Invoke($"--- ELEMENT TYPE INFO ---");
                    DiagnosticLogger.Invoke($"Element Type: {elementType.Name}");
                    DiagnosticLogger.Invoke($"Element FullName: {elementType.FullName}");
                    DiagnosticLogger.Invoke($"Element Namespace: {elementType.Namespace}");
                    DiagnosticLogger.Invoke($"Element Assembly: {elementType.Assembly.GetName().Name} v{elementType.Assembly.GetName().Version}");
                    DiagnosticLogger.Invoke($"Element AssemblyQualifiedName: {elementType.AssemblyQualifiedName}");
                    DiagnosticLogger.Invoke($"Element Assembly Location: {elementType.Assembly.Location}");
                    DiagnosticLogger.Invoke($"Element BaseType: {elementType.BaseType?.FullName ?? "null"}");

                    // Log inheritance chain
                    var baseType = elementType.BaseType;
                    var inheritanceChain = new List<string>();
                    // Walks base types up to but not including object. For an element C : B : A,
                    // it gives "B (asm) -> A (asm)".
                    while (baseType != null && baseType != typeof(object))
                    {
                        inheritanceChain.Add($"{baseType.Name} ({baseType.Assembly.GetName().Name})");
                        baseType = baseType.BaseType;
                    }

                    // A type that derives directly from object produces no inheritance line.
                    if (inheritanceChain.Count > 0)
                    {
                        DiagnosticLogger.Invoke($"Element Inheritance: {string.Join(" -> ", inheritanceChain)}");
                    }

                    LogTypeProperties(elementType, "Element");
                }
            }
            else
            {
                // Non-generic targets log their own base type and properties instead.
                DiagnosticLogger.Invoke($"BaseType: {targetType.BaseType?.FullName ?? "null"}");
                LogTypeProperties(targetType, "Target");
            }

            DiagnosticLogger.Invoke($"ResponseData.Length: {ResponseData.Length}");
            // Dumps at most the first 500 bytes as hex; a 120-byte payload is shown whole.
            DiagnosticLogger.Invoke($"HEX (first 500 bytes): {Convert.ToHexString(ResponseData.AsSpan(0, Math.Min(500, ResponseData.Length)))}");

            // Log binary header details
            LogBinaryHeader(ResponseData);
        }
        catch (Exception ex)
        {
            DiagnosticLogger.Invoke($"Failed to log diagnostics: {ex.Message}");
        }
    }

    /// <summary>
    /// Logs property information for a type.
    /// </summary>
    private void LogTypeProperties(Type type, string prefix)
    {
        if (DiagnosticLogger == null) return;

        // Lists only public instance properties that can be read and take no index parameters, so
        // indexers are left out.
        var properties = type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)
            .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
            .ToArray();

        DiagnosticLogger.Invoke($"{prefix} Property Count: {properties.Length}");

        for (var i = 0; i < properties.Length; i++)
        {
            var prop = properties[i];
            var declaringTypeName = prop.DeclaringType?.Name ?? "?";
            var declaringAsmName = prop.DeclaringType?.Assembly.GetName().Name ?? "?";
            // Each line names where the property was declared, which shows properties inherited
            // from a base type in another assembly.
            DiagnosticLogger.Invoke($"  {prefix}[{i}]: {prop.Name} : {prop.PropertyType.Name} (declared in {declaringTypeName} @ {declaringAsmName})");
        }
    }

    /// <summary>
    /// Logs binary serialization header information.
    /// </summary>
    private void LogBinaryHeader(byte[] data)
    {
        // Fewer than 3 bytes cannot hold a version, a marker and a count, so nothing is logged.
        if (DiagnosticLogger == null || data.Length < 3) return;

        // Header layout as read here: byte 0 is the version and byte 1 a marker, and when marker
        // bit 0x10 is set a property-name table follows from byte 2.
        var version = data[0];
        var marker = data[1];
        DiagnosticLogger.Invoke($"Binary Version: {version}; Marker: 0x{marker:X2}");

        if ((marker & 0x10) == 0)
        {
            DiagnosticLogger.Invoke("Header: No metadata (property names inline)");
        }
        else
        {
            // Read header property count
            var pos = 2;
            // The table starts with a varuint name count, followed by that many names, each a
            // varuint length and then UTF-8 bytes.
            var (headerPropCount, bytesRead) = ReadVarUIntFromSpan(data.AsSpan(pos));
            pos += bytesRead;

            DiagnosticLogger.Invoke($"Header Property Count: {headerPropCount}");

            // Read header property names
            for (var i = 0; i < (int)headerPropCount && pos < data.Length; i++)
            {
                // The loop stops at the stated count or at the end of the data, whichever comes
                // first.
                var (nameLen, nameLenBytes) = ReadVarUIntFromSpan(data.AsSpan(pos));
                pos += nameLenBytes;

                // A length that runs past the end is reported as truncated and ends the walk, so
                // nothing is read out of range.
                if (pos + (int)nameLen > data.Length)
                {
                    DiagnosticLogger.Invoke($"  Header[{i}]: <truncated at pos {pos}>");
                    break;
                }

                // Decodes the name bytes as UTF-8 from the current position; the position then
                // moves past them.
                var name = System.Text.Encoding.UTF8.GetString(data, pos, (int)nameLen);
                pos += (int)nameLen;
                DiagnosticLogger.Invoke($"  Header[{i}]: '{name}'");
            }
        }
    }

    /// <summary>
    /// Reads a varuint from span (standalone version for diagnostic use).
    /// Returns (value, bytesRead).
    /// </summary>
    private static (uint value, int bytesRead) ReadVarUIntFromSpan(ReadOnlySpan<byte> span)
    {
        // Decodes a base-128 value with the low bits first: each byte adds its low 7 bits at the
        // current shift, and bit 0x80 means another byte follows. For example, 0x96 0x01 gives
        // 0x16 + (1 << 7) = 150 with bytesRead 2.
        uint result = 0;
        var shift = 0;
        var pos = 0;

        while (pos < span.Length)
        {
            var b = span[pos++];
            result |= (uint)(b & 0x7F) << shift;
            if ((b & 0x80) == 0)
                break;

            shift += 7;
            // Stops after at most six bytes even if every continuation bit is set.
            if (shift > 35)
                break;
        }

        // If the span ends mid-value, the bits read so far are returned with bytesRead equal to
        // the span length; an empty span gives (0, 0).
        return (result, pos);
    }

    /// <summary>
    /// Logs error diagnostics when deserialization fails.
    /// </summary>
    private void LogResponseDataError<T>(Exception error)
    {
        // Same guard as on the success path; when logging is off, a failing decode simply
        // rethrows.
        if (DiagnosticLogger == null || ResponseData == null) return;

        try
        {
            var targetType = typeof(T);
            DiagnosticLogger.Invoke($"=== RESPONSE DATA DESERIALIZATION ERROR ===");
            DiagnosticLogger.Invoke($"Error: {error.Message}");
            DiagnosticLogger.Invoke($"Target Type: {targetType.Name}");
            DiagnosticLogger.Invoke($"Target FullName: {targetType.FullName}");
            DiagnosticLogger.Invoke($"Target Namespace: {targetType.Namespace}");
            DiagnosticLogger.Invoke($"Target Assembly: {targetType.Assembly.GetName().Name} v{targetType.Assembly.GetName().Version}");
            DiagnosticLogger.Invoke($"Target AssemblyQualifiedName: {targetType.AssemblyQualifiedName}");

            if (targetType.IsGenericType)
            {
                var genericArgs = targetType.GetGenericArguments();
                DiagnosticLogger.Invoke($"Generic Arguments: [{string.Join(", ", genericArgs.Select(t => t.FullName))}]");

                // For collections, also log element type
                if (genericArgs.Length == 1)
                {
                    var elementType = genericArgs[0];
                    DiagnosticLogger.Invoke($"Element Type: {elementType.FullName}");
                    DiagnosticLogger.Invoke($"Element Assembly: {elementType.Assembly.GetName().Name}");
                    LogTypeProperties(elementType, "Element");
                }
            }
            else
            {
                LogTypeProperties(targetType, "Target");
            }

            DiagnosticLogger.Invoke($"ResponseData.Length: {ResponseData.Length}");
            // A failure dumps up to 1000 bytes, twice the limit used on success.
            DiagnosticLogger.Invoke($"HEX (first 1000 bytes): {Convert.ToHexString(ResponseData.AsSpan(0, Math.Min(1000, ResponseData.Length)))}");

            // Log binary header details
            LogBinaryHeader(ResponseData);

            // Log inner exception
            if (error.InnerException != null)
            {
                // Only the message of the first inner exception is logged, not its stack or any
                // deeper nesting.
                DiagnosticLogger.Invoke($"Inner Exception: {error.InnerException.Message}");
            }

            DiagnosticLogger.Invoke($"Stack Trace: {error.StackTrace}");
        }
        catch (Exception ex)
        {
            // Uses a null-conditional call because the static logger can have been cleared since
            // the check at the top.
            DiagnosticLogger?.Invoke($"Failed to log error diagnostics: {ex.Message}");
        }
    }

    /// <summary>
    /// Gets decompressed JSON span for direct deserialization (zero string allocation).
    /// Only valid for Json serializer type.
    /// </summary>
    public ReadOnlySpan<byte> GetDecompressedJsonSpan()
    {
        // Returns an empty span for null data or a binary payload, since only JSON payloads are
        // compressed.
        if (ResponseData == null) return ReadOnlySpan<byte>.Empty;
        if (DataSerializerType == AcSerializerType.Binary) return ReadOnlySpan<byte>.Empty;

        EnsureDecompressed();
        // The span views the cached buffer, so repeated calls decompress only once and the span
        // stays valid while this message holds the buffer.
        return _rentedDecompressedBuffer.AsSpan(0, _decompressedLength);
    }

    /// <summary>
    /// Ensures decompression has been done and cached.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void EnsureDecompressed()
    {
        // A non-null buffer marks decompression as done; the buffer is filled on first use by
        // either GetResponseData or GetDecompressedJsonSpan.
        if (_rentedDecompressedBuffer != null) return;

        // The null-forgiving operator relies on both callers returning early when ResponseData is
        // null.
        var (buffer, length) = SignalRSerializationHelper.DecompressToRentedBuffer(ResponseData!);
        _rentedDecompressedBuffer = buffer;
        _decompressedLength = length;
    }

    public void Dispose()
    {
    }
}

/// <summary>
/// Marks a method with the integer tag that identifies its message.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class TagAttribute : Attribute
{
    public TagAttribute(int messageTag)
        => MessageTag = messageTag;
    public int MessageTag { get; init; }
}

[AttributeUsage(AttributeTargets.Method)]
public class SignalRAttribute : TagAttribute
{
    /// <summary>
    /// The extra parameters default to tag 0, SendToClientType.None and no notification text, so a
    /// plain [SignalR(tag)] sets only the message tag.
    /// </summary>
    public SignalRAttribute(int messageTag, int sendToOtherClientTag = 0, SendToClientType sendToOtherClientType = SendToClientType.None, string? sendToOtherClientNotificationMessage = null) : base(messageTag)
    {
        SendToOtherClientTag = sendToOtherClientTag;
        SendToOtherClientType = sendToOtherClientType;
        SendToOtherClientNotificationMessage = sendToOtherClientNotificationMessage;
    }

    public int SendToOtherClientTag { get; init; }
    public SendToClientType SendToOtherClientType { get; init; }
    public string? SendToOtherClientNotificationMessage { get; init; }
}

[AttributeUsage(AttributeTargets.Method)]
public class SignalRSendToClientAttribute : TagAttribute
{
    public SignalRSendToClientAttribute(int messageTag) : base(messageTag) { }
}

/// <summary>
/// Groups the five CRUD message tags of one entity, so a tag can be chosen from a change's tracking
/// state.
/// </summary>
public sealed class SignalRCrudTags
{
    public SignalRCrudTags(int getAllTag, int getItemTag, int addTag, int updateTag, int removeTag)
    {
        GetAllMessageTag = getAllTag;
        GetItemMessageTag = getItemTag;
        AddMessageTag = addTag;
        UpdateMessageTag = updateTag;
        RemoveMessageTag = removeTag;
    }

    public int GetAllMessageTag { get; }
    public int GetItemMessageTag { get; }
    public int AddMessageTag { get; }
    public int UpdateMessageTag { get; }
    public int RemoveMessageTag { get; }

    /// <summary>
    /// Unchanged maps to 0 and Created to the single-item tag; a Modified item, for example, yields
    /// UpdateMessageTag. Any value outside the six listed throws ArgumentOutOfRangeException.
    /// </summary>
    public int GetMessageTagByTrackingState(TrackingState trackingState) =>
        trackingState switch
        {
            TrackingState.Unchanged => 0,
            TrackingState.Created => GetItemMessageTag,
            TrackingState.List => GetAllMessageTag,
            TrackingState.Added => AddMessageTag,
            TrackingState.Modified => UpdateMessageTag,
            TrackingState.Deleted => RemoveMessageTag,
            _ => throw new ArgumentOutOfRangeException()
        };
}

/// <summary>
/// Records one request's timestamps and the object tied to it. IResettable lets the object pool
/// clear an instance when it is returned.
/// </summary>
public class SignalRRequestModel : IResettable
{
    public DateTime RequestDateTime;
    public DateTime ResponseDateTime;

    public object? ResponseByRequestId;

    /// <summary>
    /// Request times are taken in UTC.
    /// </summary>
    public SignalRRequestModel()
        => RequestDateTime = DateTime.UtcNow;

    public SignalRRequestModel(object responseByRequestId) : this()
    => ResponseByRequestId = responseByRequestId;

    /// <summary>
    /// Clearing ResponseByRequestId drops the reference, so a pooled instance does not keep the old
    /// object alive; returning true lets the pool keep the instance.
    /// </summary>
    public bool TryReset()
    {
        RequestDateTime = default;
        ResponseDateTime = default;
        ResponseByRequestId = null;

        return true;
    }

    /// <summary>
    /// Restamps the request time and clears the response time, so a reused instance starts like a
    /// new one.
    /// </summary>
    public void Initialize(object? responseByRequestId = null)
    {
        RequestDateTime = DateTime.UtcNow;
        ResponseDateTime = default;
        ResponseByRequestId = responseByRequestId;
    }
}


public static class SignalRRequestModelPool
{
    /// <summary>
    /// One pool is shared by the whole process; DefaultObjectPoolProvider keeps a bounded number of
    /// returned instances and creates new ones when none are free.
    /// </summary>
    private static readonly ObjectPool<SignalRRequestModel> Pool = new DefaultObjectPoolProvider().Create<SignalRRequestModel>();

    public static SignalRRequestModel Get()
    {
        var model = Pool.Get();
        // Initialize is needed because a reused instance comes back with its times reset to
        // default.
        model.Initialize();
        return model;
    }

    public static SignalRRequestModel Get(object responseByRequestId)
    {
        var model = Pool.Get();
        model.Initialize(responseByRequestId);
        return model;
    }

    /// <summary>
    /// After Return the caller must stop using the model, since the next Get may hand it out again.
    /// </summary>
    public static void Return(SignalRRequestModel model) => Pool.Return(model);
}

public static class SignalRSerializationHelper
{
    private static readonly string JsonTrue = "true";
    private static readonly string JsonFalse = "false";

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static string SerializePrimitiveToJson(object value) => value switch
    {
        int i32 => i32.ToString(),
        long i64 => i64.ToString(),
        Guid g => SerializeGuidToJson(g),
        bool b => b ? JsonTrue : JsonFalse,
        string s => SerializeObjectExtensions.ToJson(value), // Ensure proper JSON string escaping
        _ => SerializeObjectExtensions.ToJson(value)
    };

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static string SerializeGuidToJson(Guid g)
    => string.Create(38, g, static (span, guid) =>
    {
        span[0] = '"';
        guid.TryFormat(span[1..^1], out _);
        span[37] = '"';
    });

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static byte[] SerializeToBinary<T>(this T value, AcBinarySerializerOptions? options = null)
    {
        // Heap buffer - memory returned to GC after use
        var buffer = new ArrayBufferWriter<byte>(256);
        // Null options fall back to the shared default binary options.
        value.ToBinary(buffer, options ?? AcBinarySerializerOptions.Default);
        // Copies out only the written bytes, so the result length equals the serialized size, even
        // though the writer starts at 256 bytes and grows as needed.
        return buffer.WrittenSpan.ToArray();
    }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void SerializeToBinary<T>(T value, ArrayBufferWriter<byte> writer, AcBinarySerializerOptions? options = null)
    {
        // Writes into the caller's writer, so the caller owns the buffer and can reuse or copy it.
        value.ToBinary(writer, options ?? AcBinarySerializerOptions.Default);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T? DeserializeFromBinary<T>(this byte[] data)
    {
        return data.BinaryTo<T>();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T? DeserializeFromBinary<T>(ReadOnlySpan<byte> data)
    {
        return data.BinaryTo<T>();
    }

    /// <summary>
    /// JSON serialization with GZip compression.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static byte[] SerializeToCompressedJson<T>(T value, AcJsonSerializerOptions? options = null)
    {
        var json = value.ToJson(options ?? AcJsonSerializerOptions.Default);
        // The Optimal level favours smaller output over compression speed.
        return GzipHelper.Compress(json, CompressionLevel.Optimal);
    }

    /// <summary>
    /// Deserializes from GZip-compressed JSON using pooled decompression buffer.
    /// Uses pooled ArrayPool buffer with exact length - no over-allocation waste.
    /// </summary>
    public static T? DeserializeFromCompressedJson<T>(byte[] compressedData)
    {
        var (buffer, length) = GzipHelper.DecompressToRentedBuffer(compressedData.AsSpan());
        try
        {
            return TaldeLix.Core.Serializers.Jsons.AcJsonDeserializer.Deserialize<T>(new ReadOnlySpan<byte>(buffer, 0, length));
        }
        finally
        {
            // The rented buffer goes back to the shared pool in finally, even when parsing throws,
            // so the parsed result must not keep references into it.
            ArrayPool<byte>.Shared.Return(buffer);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static (byte[] buffer, int length) DecompressToRentedBuffer(byte[] compressedData)
    {
        // The caller receives a rented buffer in which only the first length bytes are valid, and
        // becomes responsible for that buffer.
        return GzipHelper.DecompressToRentedBuffer(compressedData.AsSpan());
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsValidJsonString(ReadOnlySpan<char> text)
    {
        // Checks only the first and last non-whitespace characters, not the content: " [1,2] " and
        // "{}" pass, while "abc" and "1" fail.
        var trimmed = text.Trim();
        return trimmed.Length > 1 && (trimmed[0] == '{' || trimmed[0] == '[') && (trimmed[^1] == '}' || trimmed[^1] == ']');
    }

    public static byte[]? CreateResponseData(object? responseData, AcSerializerOptions serializerOptions)
    {
        // A null payload gives null ResponseData, which GetResponseData turns back into
        // default(T).
        if (responseData == null) return null;

        // With Binary, a byte[] payload is sent unchanged as already serialized data, and
        // everything else goes through the binary serializer.
        if (serializerOptions.SerializerType == AcSerializerType.Binary)
        {
            // BinarySerializer - no JSON fallback (security policy)
            if (responseData is byte[] bytes) return bytes;
            
            // Options that are not binary serializer options fall back to the default binary
            // options.
            var options = serializerOptions as AcBinarySerializerOptions ?? AcBinarySerializerOptions.Default;
            return SerializeToBinary(responseData, options);
        }

        // JSON - GZip compress for bandwidth savings
        string json;
        // A string that already looks like a JSON object or array is sent as is. Any other string,
        // such as "abc", is serialized and so arrives as a JSON string literal.
        if (responseData is string str && IsValidJsonString(str.AsSpan()))
        {
            json = str;
        }
        else
        {
            var jsonOptions = serializerOptions as AcJsonSerializerOptions ?? AcJsonSerializerOptions.Default;
            json = responseData.ToJson(jsonOptions);
        }

        // Whatever its source, the JSON text is GZip-compressed, which matches the decompression
        // in EnsureDecompressed.
        return GzipHelper.Compress(json, CompressionLevel.Optimal);
    }
}
