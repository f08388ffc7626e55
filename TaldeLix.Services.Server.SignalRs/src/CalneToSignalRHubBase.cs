/*
 * Acts as a SignalR hub base that routes each incoming binary message, by its integer tag, to a
 * method registered in DynamicMethodCallModels, and sends the method's result back to the caller.
 * ProcessOnReceiveMessage runs the whole path: TryFindAndInvokeMethod finds the method,
 * DeserializeParameters turns the JSON payload into arguments, and ExtensionMethods.InvokeMethod
 * runs it. The result is then wrapped by CreateResponseMessage and delivered through
 * ResponseToCaller and SendMessageToClient. If no method matches the tag, or any step throws, the
 * caller gets an Error response with no data. Optional diagnostics log the result's type and the
 * first bytes of its serialized form.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Security.Claims;
using TaldeLix.Core;
using TaldeLix.Core.Consts;
using TaldeLix.Core.Enums;
using TaldeLix.Core.Extensions;
using TaldeLix.Core.Interfaces;
using TaldeLix.Core.Loggers;
using TaldeLix.Core.Serializers.Binaries;
using TaldeLix.Core.Serializers.Jsons;
using TaldeLix.Core.Helpers;
using TaldeLix.Entities;
using TaldeLix.Models.Server.DynamicMethods;
using TaldeLix.Services.SignalRs;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration;

namespace TaldeLix.Services.Server.SignalRs;

/// <summary>
/// Pairs an item with its TrackingState. The constructor is internal, so only this assembly can
/// create instances.
/// </summary>
public class ItemChangedEventArgs<T> where T : class
{
    internal ItemChangedEventArgs(T item, TrackingState trackingState)
    {
        Item = item;
        TrackingState = trackingState;
    }

    public T Item { get; }
    public TrackingState TrackingState { get; }
}

/// <summary>
/// TSignalRTags is used only to turn tag numbers into readable names for log lines. Derived hubs
/// register their handlers by adding entries to DynamicMethodCallModels.
/// </summary>
public abstract class CalneToSignalRHubBase<TSignalRTags, TLogger> : Hub<IAcSignalRHubItemServer>, IAcSignalRHubServer, IAcSignalRHubBase
    where TSignalRTags : AcSignalRTags
    where TLogger : AcLoggerBase
{
    /// <summary>
    /// When true, logs detailed diagnostics about response data size, IsCompressed flag, and header count.
    /// </summary>
    public static bool EnableBinaryDiagnostics { get; set; } = false;

    /// <summary>
    /// Searched in list order, and the first model whose MethodsByMessageTag holds the tag handles
    /// the message. A tag registered in two models therefore only ever reaches the earlier one.
    /// </summary>
    protected readonly List<AcDynamicMethodCallModel<SignalRAttribute>> DynamicMethodCallModels;

    protected TLogger Logger;
    protected IConfiguration Configuration;
    protected AcSerializerOptions SerializerOptions;

    protected CalneToSignalRHubBase(IConfiguration configuration, TLogger logger)
    {
        DynamicMethodCallModels = new List<AcDynamicMethodCallModel<SignalRAttribute>>();
        Logger = logger;
        Configuration = configuration;

        // Binary options used by CreateResponseMessage for every response. Their SerializerType is
        // what the debug size log reports.
        SerializerOptions = new AcBinarySerializerOptions();
    }

    #region SignalR events

    public override async Task OnConnectedAsync()
    {
        Logger.Debug($"Server OnConnectedAsync; ConnectionId: {GetConnectionId()}; UserIdentifier: {GetUserIdentifier()}");
        LogContextUserNameAndId();
        await base.OnConnectedAsync();
    }

    public override async Task OnDisconnectedAsync(Exception? exception)
    {
        var connectionId = GetConnectionId();
        var userIdentifier = GetUserIdentifier();

        // A disconnect that carries an exception is logged as an error, and a clean close is
        // logged at debug level.
        if (exception is null) 
            Logger.Debug($"Server OnDisconnectedAsync; ConnectionId: {connectionId}; UserIdentifier: {userIdentifier}");
        else 
            Logger.Error($"Server OnDisconnectedAsync; ConnectionId: {connectionId}; UserIdentifier: {userIdentifier}", exception);

        LogContextUserNameAndId();
        await base.OnDisconnectedAsync(exception);
    }

    /// <summary>
    /// Passes no not-found callback. The requestId is echoed back so the client can match the reply
    /// to its request.
    /// </summary>
    public virtual Task OnReceiveMessage(int messageTag, byte[] messageBytes, int? requestId)
    {
        return ProcessOnReceiveMessage(messageTag, messageBytes, requestId, null);
    }

    #endregion

    #region Message Processing Core

    /// <summary>
    /// Only the success path returns early. An unknown tag and any exception thrown anywhere in the
    /// try, including one thrown while sending the success reply, fall through to the Error reply
    /// at the end.
    /// </summary>
    protected virtual async Task ProcessOnReceiveMessage(int messageTag, byte[]? message, int? requestId, Func<string, Task>? notFoundCallback)
    {
        SignalResponseDataMessage? dataMsg = null;
        var tagName = ConstHelper.NameByValue<TSignalRTags>(messageTag);

        // A null message takes the else branch, so the length is printed as empty rather than
        // triggering the zero-length warning.
        if (message is { Length: 0 })
            Logger.Warning($"message.Length == 0! Server OnReceiveMessage; requestId: {requestId}; ConnectionId: {GetConnectionId()}; {tagName}");
        else
            Logger.Debug($"[{message?.Length:N0}b] Server OnReceiveMessage; requestId: {requestId}; ConnectionId: {GetConnectionId()}; {tagName}");

        try
        {
            if (AcDomain.IsDeveloperVersion) LogContextUserNameAndId();

            if (TryFindAndInvokeMethod(messageTag, message, tagName, out var responseData))
            {
                var responseMessage = CreateResponseMessage(messageTag, SignalResponseStatus.Success, responseData);

                // The size is the length of ResponseData, or 0 if the message is not a
                // SignalResponseDataMessage. It is logged in whole KB by integer division, so 5000
                // bytes logs as 4kb.
                if (Logger.LogLevel <= LogLevel.Debug)
                {
                    var responseSize = GetResponseSize(responseMessage);
                    Logger.Debug($"[{responseSize / 1024}kb] responseData serialized ({SerializerOptions.SerializerType})");
                }

                // DIAGNOSTICS: Log response data details before sending (ONLY IF ENABLED)
                if (EnableBinaryDiagnostics && (dataMsg = responseMessage as SignalResponseDataMessage) is { ResponseData: not null })
                {
                    // Runs only when EnableBinaryDiagnostics is set and the serialized payload is
                    // not null.
                    LogResponseDataDiagnostics(messageTag, tagName, requestId, dataMsg.ResponseData);
                }

                await ResponseToCaller(messageTag, responseMessage, requestId);
                return;
            }
            else
            {
                Logger.Warning("Not found dynamic method for the tag! " + tagName);
                // The callback gets the readable tag name and is called before the Error reply is
                // sent.
                notFoundCallback?.Invoke(tagName);
            }
        }
        catch (Exception e)
        {
            Logger.Error($"Server OnReceiveMessage; {e.Message}; {tagName}", e);
        }

        // Sent with null response data and the original requestId, so the client can still pair
        // the failure with its request.
        await ResponseToCaller(messageTag, CreateResponseMessage(messageTag, SignalResponseStatus.Error, null), requestId);
    }

    #endregion

    #region Response Handling (SERVER - BEFORE SEND DIAGNOSTICS)

    /// <summary>
    /// Decodes a base-128 varint: each byte contributes its low 7 bits, least significant group
    /// first, and a set high bit means another byte follows. For example, bytes 0xAC 0x02 give 44 +
    /// (2 &lt;&lt; 7) = 300, with bytesRead 2. Reading stops at the end of the data (a start past
    /// the end returns (0, 0)) or after at most six bytes.
    /// </summary>
    private static (uint value, int bytesRead) ReadVarUIntFromBytes(byte[] data, int startPos)
    {
        uint result = 0;
        int shift = 0;
        int pos = 0;

        while (startPos + pos < data.Length)
        {
            byte b = data[startPos + pos];
            pos++;
            result |= (uint)(b & 0x7F) << shift;
            if ((b & 0x80) == 0)
                break;
            shift += 7;
            if (shift > 35)
                break;
        }

        return (result, pos);
    }

    /// <summary>
    /// Log the exact type of the response data BEFORE serialization.
    /// This helps identify type mismatches between server and client.
    /// </summary>
    private void LogResponseDataTypeInfo(object responseData)
    {
        // Every diagnostic failure is caught and downgraded to a warning, so logging can never
        // break the reply.
        try
        {
            var type = responseData.GetType();
            
            Logger.Info("=== SERVER RESPONSE TYPE INFO (BEFORE SERIALIZE) ===");
            Logger.Info($"Runtime Type: {type.Name}");
            Logger.Info($"FullName: {type.FullName}");
            Logger.Info($"Namespace: {type.Namespace}");
            Logger.Info($"Assembly: {type.Assembly.GetName().Name} v{type.Assembly.GetName().Version}");
            Logger.Info($"AssemblyQualifiedName: {type.AssemblyQualifiedName}");
            Logger.Info($"Assembly Location: {type.Assembly.Location}");
            
            // Only generics with exactly one argument get element inspection, so List<Order>
            // inspects Order. A two-argument generic such as Dictionary<K,V> only lists its
            // argument names. A non-generic result logs its own base type and properties instead.
            if (type.IsGenericType)
            {
                var genericArgs = type.GetGenericArguments();
                Logger.Info($"Generic Arguments: [{string.Join(", ", genericArgs.Select(t => t.FullName))}]");
                
                // Deep inspect element type (List<T> -> T)
                if (genericArgs.Length == 1)
                {
                    var elementType = genericArgs[0];
                    Logger.Info($"--- ELEMENT TYPE INFO ---");
                    Logger.Info($"Element Type: {elementType.Name}");
                    Logger.Info($"Element FullName: {elementType.FullName}");
                    Logger.Info($"Element Namespace: {elementType.Namespace}");
                    Logger.Info($"Element Assembly: {elementType.Assembly.GetName().Name} v{elementType.Assembly.GetName().Version}");
                    Logger.Info($"Element AssemblyQualifiedName: {elementType.AssemblyQualifiedName}");
                    Logger.Info($"Element Assembly Location: {elementType.Assembly.Location}");
                    
                    // Log inheritance chain of element
                    Logger.Info($"Element BaseType: {elementType.BaseType?.FullName ?? "null"}");
                    
                    // Log full inheritance chain
                    var currentBase = elementType.BaseType;
                    var inheritanceChain = new List<string>();
                    // Walks base types up to, but not including, object. For Element : B : A, the
                    // line reads "B (asm) -> A (asm)", and the line is skipped when the type
                    // derives directly from object.
                    while (currentBase != null && currentBase != typeof(object))
                    {
                        inheritanceChain.Add($"{currentBase.Name} ({currentBase.Assembly.GetName().Name})");
                        currentBase = currentBase.BaseType;
                    }
                    if (inheritanceChain.Count > 0)
                    {
                        Logger.Info($"Element Inheritance: {string.Join(" -> ", inheritanceChain)}");
                    }
                    
                    // Log all public properties (to detect version differences)
                    LogTypePropertiesServer(elementType, "Element");
                }
            }
            else
            {
                Logger.Info($"BaseType: {type.BaseType?.FullName ?? "null"}");
                LogTypePropertiesServer(type, "Response");
            }
        }
        catch (Exception ex)
        {
            Logger.Warning($"Failed to log response type info: {ex.Message}");
        }
    }

    private void LogTypePropertiesServer(Type type, string prefix)
    {
        // Only public, readable, non-indexer instance properties are listed, inherited ones
        // included, and each is tagged with its declaring type and assembly.
        var props = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
            .ToArray();
        Logger.Info($"{prefix} Property Count: {props.Length}");
        for (int i = 0; i < props.Length; i++)
        {
            var p = props[i];
            var declType = p.DeclaringType?.Name ?? "?";
            var declAsm = p.DeclaringType?.Assembly.GetName().Name ?? "?";
            Logger.Info($"  {prefix}[{i}]: {p.Name} : {p.PropertyType.Name} (declared in {declType} @ {declAsm})");
        }
    }

    /// <summary>
    /// Log detailed diagnostics about response data before sending to client.
    /// </summary>
    private void LogResponseDataDiagnostics(int messageTag, string tagName, int? requestId, byte[] responseData)
    {
        try
        {
            Logger.Info($"=== SERVER RESPONSE DATA DIAGNOSTICS (AFTER SERIALIZE) ===");
            Logger.Info($"Tag: {messageTag} ({tagName}); RequestId: {requestId}; ResponseData.Length: {responseData.Length}");
            // The hex dump is capped at 500 bytes, so a 40-byte payload prints all 80 hex
            // characters.
            Logger.Info($"HEX (first 500 bytes): {Convert.ToHexString(responseData.AsSpan(0, Math.Min(500, responseData.Length)))}");

            // Byte 0 is logged as the version and byte 1 as the marker. Three bytes are required
            // so that at least one byte follows them.
            if (responseData.Length >= 3)
            {
                byte version = responseData[0];
                byte marker = responseData[1];
                Logger.Info($"Version: {version}; Marker: 0x{marker:X2}");

                // The header table is parsed only when bit 0x10 of the marker is set. Starting at
                // offset 2, it is a varint count followed by pairs of a varint length and a UTF-8
                // name. For example, 02 03 'a' 'b' 'c' 01 'x' gives two headers, "abc" and "x".
                bool isCompressed = (marker & 0x10) != 0;
                if (isCompressed)
                {
                    int pos = 2;
                    (uint headerCount, int headerBytesRead) = ReadVarUIntFromBytes(responseData, pos);
                    pos += headerBytesRead;

                    Logger.Info($"Header property count: {headerCount}");

                    // The loop stops at the declared count or at the end of the data. A name whose
                    // length would run past the end is logged as truncated, and parsing stops
                    // there.
                    for (int h = 0; h < (int)headerCount && pos < responseData.Length; h++)
                    {
                        (uint nameLen, int nLenBytes) = ReadVarUIntFromBytes(responseData, pos);
                        pos += nLenBytes;

                        if (pos + (int)nameLen > responseData.Length) 
                        {
                            Logger.Info($"  Header[{h}]: <truncated at pos {pos}>");
                            break;
                        }

                        string headerName = System.Text.Encoding.UTF8.GetString(responseData, pos, (int)nameLen);
                        pos += (int)nameLen;

                        Logger.Info($"  Header[{h}]: '{headerName}'");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Warning($"Failed to log response data diagnostics: {ex.Message}");
        }
    }

    #endregion

    #region Response Helpers

    /// <summary>
    /// Virtual, so a derived hub can change how every reply, including Error replies, is built and
    /// serialized.
    /// </summary>
    protected virtual ISignalRMessage CreateResponseMessage(int messageTag, SignalResponseStatus status, object? responseData)
    {
        return new SignalResponseDataMessage(messageTag, status, responseData, SerializerOptions);
    }

    private static int GetResponseSize(ISignalRMessage responseMessage) 
        => (responseMessage as SignalResponseDataMessage)?.ResponseData?.Length ?? 0;

    #endregion

    #region Invoke and Deserialize Logic

    /// <summary>
    /// Parameters are deserialized before invocation, so a bad payload throws here and becomes an
    /// Error reply in ProcessOnReceiveMessage. Async handlers are blocked on inside InvokeMethod,
    /// so responseData is already the awaited result.
    /// </summary>
    private bool TryFindAndInvokeMethod(int messageTag, byte[]? message, string tagName, out object? responseData)
    {
        responseData = null;
        foreach (var dynamicMethodCallModel in DynamicMethodCallModels)
        {
            if (!dynamicMethodCallModel.MethodsByMessageTag.TryGetValue(messageTag, out var methodInfoModel)) continue;

            var methodName = dynamicMethodCallModel.InstanceObject.GetType().Name + "." + methodInfoModel.MethodInfo.Name;
            var parameters = DeserializeParameters(message, methodInfoModel, tagName, methodName);

            // Parameter names are logged only when the method takes parameters; otherwise an empty
            // argument list is shown.
            Logger.Debug($"Found dynamic method for the tag! method: {methodName}({(parameters is not null ? $"{string.Join(", ", methodInfoModel.ParamInfos.Select(x => x.Name))}); {tagName}" : $"); {tagName}")}");

            // For a method with no parameters, parameters is null and the method is invoked
            // without arguments.
            responseData = methodInfoModel.MethodInfo.InvokeMethod(dynamicMethodCallModel.InstanceObject, parameters!);

            // DIAGNOSTICS: Log response DATA type info (ONLY IF ENABLED)
            // NOTE: responseData is the OBJECT, NOT SignalResponseDataMessage yet. SignalResponseDataMessage is created AFTER this.
            if (EnableBinaryDiagnostics && responseData is not null)
            {
                LogResponseDataTypeInfo(responseData);
            }

            // When the attribute asks for it, the same result is also sent to every other
            // connection under SendToOtherClientTag. That send is not awaited, and the caller
            // still gets its own reply.
            if (methodInfoModel.Attribute.SendToOtherClientType != SendToClientType.None)
                SendMessageToOthers(methodInfoModel.Attribute.SendToOtherClientTag, responseData!).Forget();

            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns null for a method with no parameters. A method that has parameters needs a non-empty
    /// binary SignalPostJsonMessage whose PostDataJson is not empty; otherwise an ArgumentException
    /// is thrown.
    /// </summary>
    private static object?[]? DeserializeParameters(byte[]? message, AcMethodInfoModel<SignalRAttribute> methodInfoModel, string tagName, string methodName)
    {
        if (methodInfoModel.ParamInfos is not { Length: > 0 }) 
            return null;

        if (message == null || message.Length == 0)
            throw new ArgumentException($"Message is null or empty but method '{methodName}' requires parameters; {tagName}");

        var signalMessage = message.DeserializeFromBinary<SignalPostJsonMessage>();

        if (string.IsNullOrEmpty(signalMessage?.PostDataJson))
            throw new ArgumentException($"Failed to deserialize message for method '{methodName}'; {tagName}");

        var postDataJson = signalMessage.PostDataJson!;
        var parameters = new object?[methodInfoModel.ParamInfos.Length];

        // A payload whose top-level object has an "Ids" property is treated as a positional id list,
        // unless the first parameter type itself declares an Ids property. Ids fill parameters in
        // order; extra ids are ignored, and missing ones fall back to their defaults.
        if (IsIdMessagePayload(postDataJson, methodInfoModel.ParamInfos[0].ParameterType))
        {
            // Example for a method (int id, bool deep = false): with two ids both parameters are
            // filled, and with one id deep falls back to false. With zero ids, id has no default,
            // so the method throws.
            var idMessage = postDataJson.JsonTo<IdMessage>();
            var idsCount = idMessage?.Ids?.Count ?? 0;

            for (var i = 0; i < methodInfoModel.ParamInfos.Length; i++)
            {
                var paramInfo = methodInfoModel.ParamInfos[i];

                if (i < idsCount)
                {
                    parameters[i] = AcJsonDeserializer.Deserialize(idMessage!.Ids![i], paramInfo.ParameterType);
                    continue;
                }

                if (paramInfo.HasDefaultValue)
                {
                    parameters[i] = paramInfo.DefaultValue;
                    continue;
                }

                throw new ArgumentException($"Missing required parameter '{paramInfo.Name}' for method '{methodName}'; {tagName}");
            }
        }
        else
        {
            // The whole JSON becomes the first argument, and every later parameter must have a
            // default. For (OrderDto dto, int page = 1), page is always 1, and a second parameter
            // without a default throws.
            parameters[0] = postDataJson.JsonTo(methodInfoModel.ParamInfos[0].ParameterType);

            for (var i = 1; i < methodInfoModel.ParamInfos.Length; i++)
            {
                var paramInfo = methodInfoModel.ParamInfos[i];

                if (paramInfo.HasDefaultValue)
                {
                    parameters[i] = paramInfo.DefaultValue;
                    continue;
                }

                throw new ArgumentException($"Missing required parameter '{paramInfo.Name}' for method '{methodName}'; {tagName}");
            }
        }

        return parameters;
    }

    /// <summary>
    /// Returns false when the first parameter's type has its own public Ids property, so that type
    /// receives the whole JSON. Otherwise the root must be a JSON object with a property named
    /// exactly "Ids". Unparsable JSON falls back to a plain search for the quoted text "Ids".
    /// </summary>
    private static bool IsIdMessagePayload(string postDataJson, Type firstParamType)
    {
        if (firstParamType.GetProperties(BindingFlags.Public | BindingFlags.Instance).Any(p => p.Name == "Ids"))
            return false;

        try
        {
            using var doc = System.Text.Json.JsonDocument.Parse(postDataJson);
            return doc.RootElement.ValueKind == System.Text.Json.JsonValueKind.Object && doc.RootElement.TryGetProperty("Ids", out _);
        }
        catch (System.Text.Json.JsonException)
        {
            return postDataJson.Contains("\"Ids\"");
        }
    }

    private static bool IsPrimitiveOrStringOrEnum(Type type)
        => type == typeof(string) || type.IsEnum || type.IsValueType || type == typeof(DateTime);

    #endregion

    #region Public Messaging Methods

    /// <summary>
    /// Sent with a null requestId, so the client receives it as an unsolicited message rather than
    /// as a reply.
    /// </summary>
    protected virtual Task ResponseToCallerWithContent(int messageTag, object content) => ResponseToCaller(messageTag, CreateResponseMessage(messageTag, SignalResponseStatus.Success, content), null);

    /// <summary>
    /// Clients.Caller is the connection that sent the message currently being handled.
    /// </summary>
    protected virtual Task ResponseToCaller(int messageTag, ISignalRMessage message, int? requestId) => SendMessageToClient(Clients.Caller, messageTag, message, requestId);

    protected virtual Task SendMessageToUserIdWithContent(string userId, int messageTag, object content) => SendMessageToUserIdInternal(userId, messageTag, CreateResponseMessage(messageTag, SignalResponseStatus.Success, content), null);

    protected virtual Task SendMessageToUserIdInternal(string userId, int messageTag, ISignalRMessage message, int? requestId) =>
        SendMessageToClient(Clients.User(userId), messageTag, message, requestId);

    protected virtual Task SendMessageToConnectionIdWithContent(string connectionId, int messageTag, object content) => SendMessageToConnectionIdInternal(connectionId, messageTag, CreateResponseMessage(messageTag, SignalResponseStatus.Success, content), null);

    protected virtual Task SendMessageToConnectionIdInternal(string connectionId, int messageTag, ISignalRMessage message, int? requestId) =>
        SendMessageToClient(Clients.Client(connectionId), messageTag, message, requestId);

    /// <summary>
    /// Clients.Others means every connection except the current caller. No requestId is attached.
    /// </summary>
    protected virtual Task SendMessageToOthers(int messageTag, object content) => SendMessageToClient(Clients.Others, messageTag, CreateResponseMessage(messageTag, SignalResponseStatus.Success, content));

    protected virtual Task SendMessageToAll(int messageTag, object content) => SendMessageToClient(Clients.All, messageTag, CreateResponseMessage(messageTag, SignalResponseStatus.Success, content));

    #endregion

    #region Core Transport Logic

    /// <summary>
    /// Serializes the whole message to binary and logs its size in whole KB, so 1500 bytes logs as
    /// 1kb and anything under 1024 as 0kb. The ConnectionId in both log lines is the current
    /// context's connection, not the target's.
    /// </summary>
    protected virtual async Task SendMessageToClient(IAcSignalRHubItemServer sendTo, int messageTag, ISignalRMessage message, int? requestId = null)
    {
        var responseBytes = message.SerializeToBinary();
        var tagName = ConstHelper.NameByValue<TSignalRTags>(messageTag);

        Logger.Debug($"[{responseBytes.Length / 1024}kb] Server sending message to client; requestId: {requestId}; Aborted: {IsConnectionAborted()}; ConnectionId: {GetConnectionId()}; {tagName}");

        await sendTo.OnReceiveMessage(messageTag, responseBytes, requestId);

        Logger.Debug($"Server sent message to client; requestId: {requestId}; ConnectionId: {GetConnectionId()}; {tagName}");
    }

    #endregion

    #region Helpers

    /// <summary>
    /// These Context accessors are virtual so a derived hub can supply its own values. They are
    /// valid only while a hub invocation is running.
    /// </summary>
    protected virtual string GetConnectionId() => Context.ConnectionId;

    protected virtual bool IsConnectionAborted() => Context.ConnectionAborted.IsCancellationRequested;

    protected virtual string? GetUserIdentifier() => Context.UserIdentifier;

    protected virtual System.Security.Claims.ClaimsPrincipal? GetUser() => Context.User;

    /// <summary>
    /// Returns early when there is no user. The name-identifier claim is parsed as a Guid, and a
    /// missing or malformed value leaves userId as Guid.Empty. Developer versions log the result as
    /// a conditional warning, and other builds log it at debug level.
    /// </summary>
    protected virtual void LogContextUserNameAndId()
    {
        var user = GetUser();
        if (user == null) return;

        var userName = user.Identity?.Name;
        Guid.TryParse(user.FindFirstValue("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier"), out var userId);
        
        if (AcDomain.IsDeveloperVersion)
            Logger.WarningConditional($"SignalR.Context; userName: {userName}; userId: {userId}");
        else
            Logger.Debug($"SignalR.Context; userName: {userName}; userId: {userId}");
    }

    #endregion
}
