/*
 * Implements a request/response layer over one SignalR hub method, "OnReceiveMessage", used in
 * both directions with an int tag, an optional binary payload and an optional request id. Each
 * outgoing request first calls StartConnection. It then registers a pooled request model under a
 * fresh id in the concurrent dictionary shared by all sends, before the bytes go out.
 * OnReceiveMessage matches replies by that id in one of three ways: it stores the message for an
 * awaiting sender, runs an Action or Func callback, or passes unmatched messages to the abstract
 * MessageReceived. The Closed handler empties the dictionary. Without a URL, HubConnection is null
 * and the virtual transport methods do nothing unless a subclass overrides them.
 */
using TaldeLix.Core;
using System.Collections.Concurrent;
using TaldeLix.Core.Loggers;
using TaldeLix.Core.Extensions;
using TaldeLix.Core.Helpers;
using TaldeLix.Core.Serializers.Binaries;
using TaldeLix.Interfaces.Entities;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.Text;

namespace TaldeLix.Services.SignalRs;

/// <summary>
/// Subclasses supply MessageReceived for server-initiated messages and may replace the connection
/// handling through the protected virtual methods.
/// </summary>
public abstract class AcSignalRClientBase : IAcSignalRHubClient, IAcSignalRHubBase
{
    /// <summary>
    /// Null only when the logger-only constructor is used; every use goes through a
    /// null-conditional fallback.
    /// </summary>
    protected readonly HubConnection? HubConnection;
    protected readonly AcLoggerBase Logger;

    /// <summary>
    /// The polling interval, in milliseconds, passed with MsFirstDelay to TaskHelper.WaitToAsync
    /// while an awaited request waits for its response.
    /// </summary>
    public int MsDelay = 25;
    public int MsFirstDelay = 50;
    /// <summary>
    /// The limit in milliseconds that StartConnection passes to TaskHelper.WaitToAsync while
    /// waiting for the Connected state.
    /// </summary>
    public int ConnectionTimeout = 10000;
    /// <summary>
    /// The limit for awaited requests, 60 000 ms. If no reply arrives in that time, the request is
    /// logged as timed out and default is returned.
    /// </summary>
    public int TransportSendTimeout = 60 * 1000;
    /// <summary>
    /// Passed with every tag to ConstHelper.NameByValue when building log lines.
    /// </summary>
    private const string TagsName = "SignalRTags";

    protected AcSignalRClientBase(string fullHubName, AcLoggerBase logger)
    {
        Logger = logger;
        Logger.Detail(fullHubName);

        HubConnection = new HubConnectionBuilder()
            .WithUrl(fullHubName, HttpTransportType.WebSockets, (HttpConnectionOptions options) =>
            {
                // Both buffers are set to 30 000 000 bytes, because whole serialized payloads
                // travel as single byte arrays.
                options.TransportMaxBufferSize = 30000000;
                options.ApplicationMaxBufferSize = 30000000;
                options.CloseTimeout = TimeSpan.FromSeconds(10);
                // Skipping negotiation works only with the WebSockets transport, which is why
                // WithUrl names that transport explicitly.
                options.SkipNegotiation = true;
            })
            .ConfigureLogging(logging =>
            {
                // Client library logging below Warning is dropped before it reaches the Ac logger.
                logging.SetMinimumLevel(Microsoft.Extensions.Logging.LogLevel.Warning);
                logging.AddAcLogger(_ => Logger);
            })
            .WithAutomaticReconnect()
            .WithStatefulReconnect()
            .WithKeepAliveInterval(TimeSpan.FromSeconds(60))
            .WithServerTimeout(TimeSpan.FromSeconds(180))
            .Build();

        // Closed is how the client learns that the connection has ended, so waiting requests can
        // be discarded.
        HubConnection.Closed += HubConnection_Closed;

        // Server messages arrive on the same method name that SendToHubAsync invokes, with the
        // same three arguments.
        HubConnection.On<int, byte[]?, int?>("OnReceiveMessage", OnReceiveMessage);
    }

    /// <summary>
    /// Builds no connection, so GetConnectionState reports Disconnected and every send returns
    /// early. This holds until a subclass overrides the virtual transport methods.
    /// </summary>
    protected AcSignalRClientBase(AcLoggerBase logger)
    {
        Logger = logger;
        HubConnection = null;
    }

    /// <summary>
    /// Logs at Warning only if requests were still waiting, with their count, and then drops them
    /// all.
    /// </summary>
    private Task HubConnection_Closed(Exception? arg)
    {
        if (_responseByRequestId.IsEmpty) Logger.DebugConditional("Client HubConnection_Closed");
        else Logger.Warning($"Client HubConnection_Closed; {nameof(_responseByRequestId)} count: {_responseByRequestId.Count}");

        // Callback entries removed here are never invoked, and their models are not returned to
        // the pool.
        ClearPendingRequests();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Maps request id to its pooled model. ResponseByRequestId is null while a response is
    /// awaited, or a callback; OnReceiveMessage replaces the null with the received message.
    /// </summary>
    private readonly ConcurrentDictionary<int, SignalRRequestModel> _responseByRequestId = new();

    /// <summary>
    /// A count of one lets only a single caller check the state and start the connection at a time.
    /// </summary>
    private readonly SemaphoreSlim _startLock = new(1, 1);


    public async Task StartConnection()
    {
        await _startLock.WaitAsync();
        try
        {
            // StartAsync is called only from Disconnected, because SignalR rejects a start while
            // the connection is connecting, reconnecting or connected. Concurrent senders
            // therefore trigger at most one start.
            if (GetConnectionState() == HubConnectionState.Disconnected) await StartConnectionInternal();
        }
        finally
        {
            _startLock.Release();
        }

        // The wait happens after the lock is released. Callers that find the connection Connecting
        // or Reconnecting wait up to ConnectionTimeout (10 000 ms) for Connected, but do not block
        // the lock.
        if (!IsConnected())
            await TaskHelper.WaitToAsync(() => IsConnected(), ConnectionTimeout, 10, 25);
    }

    #region Abstract Methods - Implementasyonlar alt sınıflarda yapılmalı

    /// <summary>
    /// Gets the current connection state
    /// </summary>
    protected virtual HubConnectionState GetConnectionState()
        => HubConnection?.State ?? HubConnectionState.Disconnected;

    /// <summary>
    /// Checks if the connection is currently connected
    /// </summary>
    protected virtual bool IsConnected() 
        => GetConnectionState() == HubConnectionState.Connected;

    /// <summary>
    /// Internal method to start the connection
    /// </summary>
    protected virtual async Task StartConnectionInternal()
        => await (HubConnection?.StartAsync() ?? Task.CompletedTask);

    /// <summary>
    /// Internal method to stop the connection
    /// </summary>
    protected virtual async Task StopConnectionInternal()
        => await (HubConnection?.StopAsync() ?? Task.CompletedTask);

    /// <summary>
    /// Internal method to dispose the connection
    /// </summary>
    protected virtual async ValueTask DisposeConnectionInternal()
        => await (HubConnection?.DisposeAsync() ?? ValueTask.CompletedTask);

    /// <summary>
    /// Sends a message to the hub using the connection's method
    /// </summary>
    protected virtual async Task SendToHubAsync(int messageTag, byte[]? messageBytes, int? requestId)
        => await (HubConnection?.SendAsync("OnReceiveMessage", messageTag, messageBytes, requestId) ?? Task.CompletedTask);

    /// <summary>
    /// Gets the pending requests dictionary
    /// </summary>
    protected ConcurrentDictionary<int, SignalRRequestModel> GetPendingRequests() => _responseByRequestId;

    /// <summary>
    /// Clears all pending requests
    /// </summary>
    protected void ClearPendingRequests() => _responseByRequestId.Clear();

    /// <summary>
    /// Registers a pending request with callback
    /// </summary>
    protected void RegisterPendingRequest(int requestId, SignalRRequestModel model)
        => _responseByRequestId[requestId] = model;

    /// <summary>
    /// Called without being awaited from OnReceiveMessage for any message whose request id is null
    /// or not registered.
    /// </summary>
    protected abstract Task MessageReceived(int messageTag, byte[] messageBytes);

    #endregion

    /// <summary>
    /// The connection is disposed right after it is stopped, so stopping releases the
    /// HubConnection.
    /// </summary>
    public async Task StopConnection()
    {
        await StopConnectionInternal();
        await DisposeConnectionInternal();
    }

    /// <summary>
    /// The fresh request id is not registered. Any reply carrying it is treated as unsolicited and
    /// goes to MessageReceived.
    /// </summary>
    public virtual Task SendMessageToServerAsync(int messageTag) => SendMessageToServerAsync(messageTag, null, GetNextRequestId());


    /// <summary>
    /// Sends a message to the server without expecting a response.
    /// </summary>
    /// <param name="messageTag">An integer identifying the type of message.</param>
    /// <param name="message">Message contetnt</param>
    /// <param name="requestId">Request id for response callback method.</param>
    /// <remarks>If the tag (0) none!</remarks>
    public virtual async Task SendMessageToServerAsync(int messageTag, ISignalRMessage? message, int? requestId)
    {
        // Logged before the connect attempt, so the state shown is the state before
        // StartConnection.
        Logger.DebugConditional($"Client SendMessageToServerAsync sending; {nameof(requestId)}: {requestId}; ConnectionState: {GetConnectionState()}; {ConstHelper.NameByValue(TagsName, messageTag)}");

        // Every send goes through StartConnection, so callers never have to connect first.
        await StartConnection();

        // A null message is sent as a null payload; the server receives only the tag and request
        // id.
        var msgBytes = message == null ? null : SignalRSerializationHelper.SerializeToBinary((ISignalRMessage)message);

        // If the connection is still not up after the wait, nothing is sent and nothing is thrown.
        // An awaiting caller then waits out the full TransportSendTimeout before getting default.
        if (!IsConnected())
        {
            Logger.Error($"Client SendMessageToServerAsync error! ConnectionState: {GetConnectionState()};");
            return;
        }

        await SendToHubAsync(messageTag, msgBytes, requestId);
    }

    #region PostAsync // ClientToServer

    /// <summary>
    /// A single parameter or an array is wrapped in an IdMessage inside a SignalPostJsonDataMessage
    /// and sent as an awaited request.
    /// </summary>
    public virtual Task<TResponseData> PostAsync<TResponseData>(int messageTag, object parameter) => SendMessageToServerAsync<TResponseData>(messageTag, new SignalPostJsonDataMessage<IdMessage>(new IdMessage(parameter)), GetNextRequestId());
    public virtual Task<TResponseData> PostAsync<TResponseData>(int messageTag, object[] parameters) => SendMessageToServerAsync<TResponseData>(messageTag, new SignalPostJsonDataMessage<IdMessage>(new IdMessage(parameters)), GetNextRequestId());

    #endregion

    #region GetById // ClientFromServer

    /// <summary>
    /// Id lookups are plain posts: one id uses the single-parameter overload and several ids use
    /// the array overload.
    /// </summary>
    public virtual Task<TResponseData> GetByIdAsync<TResponseData>(int messageTag, object id) => PostAsync<TResponseData>(messageTag, id);
    public virtual Task<TResponseData> GetByIdAsync<TResponseData>(int messageTag, params object?[] ids) => PostAsync<TResponseData>(messageTag, ids);

    /// <summary>
    /// The callback variants register the callback and return once the message is sent, not when
    /// the reply arrives.
    /// </summary>
    public virtual Task GetByIdAsync<TResponseData>(int messageTag, Func<SignalResponseDataMessage, Task> responseCallback, object id) => SendMessageToServerAsync(messageTag, new SignalPostJsonDataMessage<IdMessage>(new IdMessage(id)), responseCallback);
    public virtual Task GetByIdAsync<TResponseData>(int messageTag, Func<SignalResponseDataMessage, Task> responseCallback, object?[] ids) => SendMessageToServerAsync(messageTag, new SignalPostJsonDataMessage<IdMessage>(new IdMessage(ids)), responseCallback);

    #endregion

    #region GetAll // ClientFromServer

    /// <summary>
    /// Sends no payload. The params overload below also sends no payload when given null or an
    /// empty array, so both reach the server the same way.
    /// </summary>
    public virtual Task<TResponseData> GetAllAsync<TResponseData>(int messageTag) => SendMessageToServerAsync<TResponseData>(messageTag);
    public virtual Task<TResponseData> GetAllAsync<TResponseData>(int messageTag, params object?[] contextParams) => SendMessageToServerAsync<TResponseData>(messageTag, contextParams == null || contextParams.Length == 0 ? null : new SignalPostJsonDataMessage<IdMessage>(new IdMessage(contextParams)), GetNextRequestId());


    /// <summary>
    /// The callback receives the raw SignalResponseDataMessage, so it does its own typed extraction
    /// and status checks.
    /// </summary>
    public virtual Task GetAllAsync<TResponseData>(int messageTag, Func<SignalResponseDataMessage, Task> responseCallback) => SendMessageToServerAsync(messageTag, null, responseCallback);

    /// <summary>
    /// Sends a GetAll request with context parameters and callback.
    /// Error responses (Status == Error) are passed to the callback - the callback must check responseData.Status.
    /// </summary>
    public virtual Task GetAllAsync<TResponseData>(int messageTag, Func<SignalResponseDataMessage, Task> responseCallback, object?[] contextParams) => SendMessageToServerAsync(messageTag, contextParams == null || contextParams.Length == 0 ? null : new SignalPostJsonDataMessage<IdMessage>(new IdMessage(contextParams)), responseCallback);

    #endregion

    #region Post Data

    /// <summary>
    /// The reply is read back as the same type that was posted. The overload below allows a
    /// separate response type.
    /// </summary>
    public virtual Task<TPostData> PostDataAsync<TPostData>(int messageTag, TPostData postData) where TPostData : class => SendMessageToServerAsync<TPostData>(messageTag, CreatePostMessage(postData), GetNextRequestId());
    public virtual Task<TResponseData> PostDataAsync<TPostData, TResponseData>(int messageTag, TPostData postData) => SendMessageToServerAsync<TResponseData>(messageTag, CreatePostMessage(postData), GetNextRequestId());

    /// <summary>
    /// Like the other callback sends, the id and its model are registered before the message is
    /// sent.
    /// </summary>
    public virtual Task PostDataAsync<TPostData>(int messageTag, TPostData postData, Func<SignalResponseDataMessage, Task> responseCallback) => SendMessageToServerAsync(messageTag, CreatePostMessage(postData), responseCallback);
    public virtual Task PostDataAsync<TPostData, TResponseData>(int messageTag, TPostData postData, Func<SignalResponseDataMessage, Task> responseCallback) => SendMessageToServerAsync(messageTag, CreatePostMessage(postData), responseCallback);

    /// <summary>
    /// Sends a typed post request with fire-and-forget response callback.
    /// Error responses (Status == Error) are passed to the callback - the callback must check responseData.Status.
    /// </summary>
    public virtual Task PostDataAsync<TPostData>(int messageTag, TPostData postData, Action<SignalResponseDataMessage> responseCallback)
    {
        // The model is stored under the id before sending, so a reply that comes back quickly
        // still finds its entry. Without it, the reply would fall through to MessageReceived.
        var requestId = GetNextRequestId();
        var responseModel = SignalRRequestModelPool.Get(responseCallback);
        _responseByRequestId[requestId] = responseModel;
        var message = CreatePostMessage(postData);
        return SendMessageToServerAsync(messageTag, message, requestId);
    }

    /// <summary>
    /// Strings, enums and other value types are wrapped in an IdMessage, while other reference
    /// types travel as their own payload. For example, posting 42 sends IdMessage(42), and posting
    /// an entity object sends SignalPostJsonDataMessage of that entity type.
    /// </summary>
    private static ISignalRMessage CreatePostMessage<TPostData>(TPostData postData) =>
        typeof(TPostData) == typeof(string) || typeof(TPostData).IsEnum || typeof(TPostData).IsValueType
            ? new SignalPostJsonDataMessage<IdMessage>(new IdMessage(postData))
            : new SignalPostJsonDataMessage<TPostData>(postData!);

    /// <summary>
    /// GetAllAsync helper for List<typeparamref name="TResponseItem"/> 
    /// </summary>
    /// <param name="intoList"></param>
    /// <param name="messageTag"></param>
    /// <param name="contextParams"></param>
    /// <param name="callback"></param>
    /// <typeparam name="TResponseItem"></typeparam>
    public Task GetAllIntoAsync<TResponseItem>(List<TResponseItem> intoList, int messageTag, object?[]? contextParams = null, Action? callback = null) where TResponseItem : IEntityGuid
        => GetAllAsync<List<TResponseItem>>(messageTag, contextParams)
            .ContinueWith(task =>
                {
                    // Reads task.Result, which is already complete here, so nothing blocks; a
                    // timeout or server error shows up as a null count.
                    var log = $"GetAllIntoAsync<{typeof(TResponseItem).Name}>(); dataCount: {task.Result?.Count}; {ConstHelper.NameByValue(TagsName, messageTag)};";

                    // The list is cleared on both outcomes, so a failed fetch leaves it empty
                    // rather than holding stale items.
                    intoList.Clear();

                    // A null result means timeout, failure or null data; it is logged as an error
                    // instead of filling the list.
                    if (task.Result != null)
                    {
                        Logger.Debug(log);
                        intoList.AddRange(task.Result);
                    }
                    else
                    {
                        Logger.Error(log);
                    }

                    // The callback runs whether or not data arrived. Like the list update, it runs
                    // on a thread-pool thread under TaskScheduler.Default, not on the caller's
                    // context.
                    callback?.Invoke();
                }
                , TaskScheduler.Default);


    #endregion

    /// <summary>
    /// Awaited sends always take a fresh id from GetNextRequestId.
    /// </summary>
    public virtual Task<TResponse> SendMessageToServerAsync<TResponse>(int messageTag) => SendMessageToServerAsync<TResponse>(messageTag, null, GetNextRequestId());
    public virtual Task<TResponse> SendMessageToServerAsync<TResponse>(int messageTag, ISignalRMessage message) => SendMessageToServerAsync<TResponse>(messageTag, message, GetNextRequestId());

    public virtual async Task SendMessageToServerAsync(int messageTag, ISignalRMessage? message, Func<SignalResponseDataMessage, Task> responseCallback)
    {
        // The id is registered before the send, for the same reason as in the Action-based
        // PostDataAsync.
        var requestId = GetNextRequestId();
        var requestModel = SignalRRequestModelPool.Get(responseCallback);
        _responseByRequestId[requestId] = requestModel;

        await SendMessageToServerAsync(messageTag, message, requestId);
    }

    /// <summary>
    /// Sends a normal request and waits for the response.
    /// </summary>
    /// <param name="messageTag">Message tag</param>
    /// <param name="message">Payload message</param>
    /// <typeparam name="TResponse"></typeparam>
    /// <returns>TResponse</returns>
    protected virtual async Task<TResponse> SendMessageToServerAsync<TResponse>(int messageTag, ISignalRMessage? message, int requestId)
    {
        Logger.DebugConditional($"Client SendMessageToServerAsync<TResult>; {nameof(requestId)}: {requestId}; {ConstHelper.NameByValue(TagsName, messageTag)}");

        // Local start time, used only in the timeout message; replaced by the model's
        // RequestDateTime once a reply is taken.
        var startTime = DateTime.Now;

        // A model from Get() with no callback keeps ResponseByRequestId null. That null selects
        // the store-the-reply branch in OnReceiveMessage, which is what the wait below watches
        // for.
        var requestModel = SignalRRequestModelPool.Get();

        _responseByRequestId[requestId] = requestModel;

        // The send sits outside the try, so an exception thrown while sending reaches the caller
        // instead of turning into default.
        await SendMessageToServerAsync(messageTag, message, requestId);

        try
        {

            // All three conditions must pass: the reply arrives within TransportSendTimeout (60
            // 000 ms, with MsFirstDelay 50 and MsDelay 25 passed as timing values), the entry is
            // removed by this caller, and the stored object is a SignalResponseDataMessage. If any
            // fails, the timeout log below runs.
            if (await TaskHelper.WaitToAsync(() => _responseByRequestId[requestId].ResponseByRequestId != null, TransportSendTimeout, MsDelay, MsFirstDelay) && _responseByRequestId.TryRemove(requestId, out var responseModel) && responseModel.ResponseByRequestId is SignalResponseDataMessage responseMessage)
            {
                // The logged total is measured from the model's RequestDateTime, so it covers the
                // full round trip.
                startTime = responseModel.RequestDateTime;

                // The model can go back to the pool at once, because the reply is already held in
                // responseMessage.
                SignalRRequestModelPool.Return(responseModel);

                if (responseMessage.Status == SignalResponseStatus.Error)
                {
                    var errorText = $"Client SendMessageToServerAsync<TResponseData> response error; await; tag: {messageTag}; Status: {responseMessage.Status}; ConnectionState: {GetConnectionState()}; requestId: {requestId}";
                    Logger.Error(errorText);
                    // The exception is caught below, so a server-reported error is logged and the
                    // caller gets default, as callers that show a failure message on null expect.
                    return await Task.FromException<TResponse>(new Exception(errorText));
                }

                // Ha TResponse = SignalResponseDataMessage, return raw response, ne deserializáljuk!
                if (typeof(TResponse) == typeof(SignalResponseDataMessage))
                {
                    // Any serializer type other than Binary is labeled JSON in the log.
                    var serializerType = responseMessage.DataSerializerType == Core.Serializers.Jsons.AcSerializerType.Binary ? "Binary" : "JSON";
                    Logger.Info($"Client returning raw SignalResponseDataMessage ({serializerType}). Total: {DateTime.UtcNow.Subtract(startTime).TotalMilliseconds} ms! requestId: {requestId}; tag: {messageTag} [{ConstHelper.NameByValue(TagsName, messageTag)}]");

                    // The cast through object lets the generic method return the message as
                    // TResponse without deserializing it.
                    return (TResponse)(object)responseMessage;
                }

                var responseData = responseMessage.GetResponseData<TResponse>();

                // Null data with Success is logged as Info and returns default. Null with any
                // other non-Error status takes the else branch and is returned as null.
                if (responseData == null && responseMessage.Status == SignalResponseStatus.Success)
                {
                    Logger.Info($"Client received null response. Total: {DateTime.UtcNow.Subtract(startTime).TotalMilliseconds} ms! requestId: {requestId}; tag: {messageTag} [{ConstHelper.NameByValue(TagsName, messageTag)}]");
                    return default;
                }
                else
                {
                    var serializerType = responseMessage.DataSerializerType == Core.Serializers.Jsons.AcSerializerType.Binary ? "Binary" : "JSON";
                    Logger.Info($"Client deserialized response ({serializerType}). Total: {DateTime.UtcNow.Subtract(startTime).TotalMilliseconds} ms! requestId: {requestId}; tag: {messageTag} [{ConstHelper.NameByValue(TagsName, messageTag)}]");

                    return responseData;
                }
            }
            else
            {
                // Reached on a real timeout, and also when another path already removed the entry
                // or the stored object was not a response message.
                Logger.Error($"Client timeout after: {(DateTime.Now - startTime).TotalSeconds} sec! ConnectionState: {GetConnectionState()}; requestId: {requestId}; tag: {messageTag} [{ConstHelper.NameByValue(TagsName, messageTag)}]");
            }
        }
        catch (Exception ex)
        {
            // Also catches the exception that the Error-status branch throws on purpose.
            Logger.Error($"Client SendMessageToServerAsync; requestId: {requestId}; ConnectionState: {GetConnectionState()}; {ex.Message}; {ConstHelper.NameByValue(TagsName, messageTag)}", ex);
        }

        // Cleans up after a timeout or exception; after a successful TryRemove above, this finds
        // nothing.
        if (_responseByRequestId.TryRemove(requestId, out var removedModel))
            SignalRRequestModelPool.Return(removedModel);

        // A timeout, a failure or an Error status from the server returns default rather than
        // throwing.
        return default;
    }

    /// <summary>
    /// Virtual so a subclass can supply its own id source; ids must not collide with ids still in
    /// the dictionary.
    /// </summary>
    protected virtual int GetNextRequestId() => AcDomain.NextUniqueInt32;


    /// <summary>
    /// Response or call from server!
    /// </summary>
    /// <param name="requestId"></param>
    /// <param name="messageTag"></param>
    /// <param name="messageBytes"></param>
    public virtual Task OnReceiveMessage(int messageTag, byte[]? messageBytes, int? requestId)
    {
        // Built once and reused in every log line below.
        var log = $"Client OnReceiveMessage; {nameof(requestId)}: {requestId}; {ConstHelper.NameByValue(TagsName, messageTag)}";

        // Only a warning: an empty or null payload still goes through the reply or unsolicited
        // path.
        if (messageBytes == null || messageBytes.Length == 0) Logger.Warning("message.Length == 0! " + log);

        try
        {
            // Only ids still registered count as replies. Replies with a null id, or arriving
            // after a timeout or a Closed clear, go to MessageReceived.
            if (requestId != null && _responseByRequestId.TryGetValue(requestId.Value, out var modelInvoker))
            {
                var key = requestId.Value;

                // Recorded on the shared model so the latency line below can subtract
                // RequestDateTime.
                modelInvoker.ResponseDateTime = DateTime.UtcNow;

                // Size is shown in whole kilobytes by integer division; for example, 3 000 bytes
                // shows as 2kb.
                Logger.Debug($"[{modelInvoker.ResponseDateTime.Subtract(modelInvoker.RequestDateTime).TotalMilliseconds:N0}ms][{messageBytes.Length / 1024}kb]{log}");

                // Debug: log first bytes of received payload
                LogBinaryDiagnostics(messageTag, messageBytes, requestId);

                // A null result from deserialization becomes an empty SignalResponseDataMessage,
                // so waiters and callbacks always receive an object.
                var responseData = SignalRSerializationHelper.DeserializeFromBinary<SignalResponseDataMessage>(messageBytes!) ?? new SignalResponseDataMessage();

                switch (modelInvoker.ResponseByRequestId)
                {
                    // Awaited request: the reply is stored and the entry stays, because the
                    // waiting sender removes it and returns the model itself.
                    case null:
                        modelInvoker.ResponseByRequestId = responseData;
                        return Task.CompletedTask;
                    // The entry is removed and pooled before the callback runs. If the callback
                    // throws, the catch below finds nothing to remove, logs and rethrows.
                    case Action<SignalResponseDataMessage> callbackAction:
                        if (_responseByRequestId.TryRemove(key, out var requestModel1))
                            SignalRRequestModelPool.Return(requestModel1);
                        callbackAction(responseData);
                        return Task.CompletedTask;
                    // The callback's Task is returned rather than awaited, so failures after its
                    // first await do not reach this catch.
                    case Func<SignalResponseDataMessage, Task> callbackFunc:
                        if (_responseByRequestId.TryRemove(key, out var requestModel2))
                            SignalRRequestModelPool.Return(requestModel2);
                        return callbackFunc(responseData);
                    // Logs the unexpected type's name and releases the entry.
                    default:
                        Logger.Error("Client OnReceiveMessage switch; unknown message type: " + modelInvoker.ResponseByRequestId?.GetType().Name + "; " + ConstHelper.NameByValue(TagsName, messageTag));
                        if (_responseByRequestId.TryRemove(key, out var requestModel3))
                            SignalRRequestModelPool.Return(requestModel3);
                        return Task.CompletedTask;
                }
            }

            Logger.Info(log);
            // The Task from MessageReceived is passed to Forget instead of being awaited, so the
            // hub handler returns at once.
            MessageReceived(messageTag, messageBytes!).Forget();
        }
        catch (Exception ex)
        {
            // Production logging with full context
            if (messageBytes?.Length > 0)
            {
                // The hex dump and header keys are written only when there are bytes to show.
                LogBinaryDiagnosticsOnError(messageTag, messageBytes, requestId, ex);
            }

            // Releases the entry so a failed reply does not leave a waiter watching a model that
            // no longer exists.
            if (requestId != null && _responseByRequestId.TryRemove(requestId.Value, out var requestModel))
                SignalRRequestModelPool.Return(requestModel);
            Logger.Error($"Client OnReceiveMessage; requestId: {requestId}; ConnectionState: {GetConnectionState()}; {ex.Message}; {ConstHelper.NameByValue(TagsName, messageTag)}", ex);
            // Rethrown after logging, so the exception reaches the SignalR handler invocation.
            throw;
        }

        // Reached only on the unsolicited path; every reply case returns inside the switch.
        return Task.CompletedTask;
    }

    /// <summary>
    /// Enables binary diagnostics logging for debugging serialization issues
    /// </summary>
    public bool EnableBinaryDiagnostics { get; set; }

    /// <summary>
    /// Logs detailed binary diagnostics for debugging
    /// </summary>
    private void LogBinaryDiagnostics(int messageTag, byte[] messageBytes, int? requestId)
    {
        // Off by default, as a bool property starts false; the check comes first so normal traffic
        // pays only for it.
        if (!EnableBinaryDiagnostics || messageBytes.Length == 0)
            return;

        try
        {
            // At most 500 bytes are shown, which gives up to 1 000 hex characters.
            var hexPreview = Convert.ToHexString(messageBytes.AsSpan(0, Math.Min(500, messageBytes.Length)));

            Logger.Info($"=== BINARY DIAGNOSTICS === Tag: {messageTag}; RequestId: {requestId}; Length: {messageBytes.Length}");
            Logger.Info("HEX (first 500 bytes): " + hexPreview);

            // The layout logged here is byte 0 as version and byte 1 as marker. When the marker
            // has bit 0x10 set, byte 2 is a header count, followed by keys that are each prefixed
            // with a one-byte length.
            if (messageBytes.Length >= 3)
            {
                var version = messageBytes[0];
                var marker = messageBytes[1];

                Logger.Info($"Version: {version}; Marker: 0x{marker:X2}");

                if ((marker & 0x10) != 0 && messageBytes.Length > 2) // HeaderProperties present
                {
                    var headerCount = messageBytes[2];
                    Logger.Info($"Header property count: {headerCount}");

                    int pos = 3;
                    // Stops after 10 keys or at the end of the buffer, whichever comes first.
                    for (int i = 0; i < Math.Min((int)headerCount, 10) && pos < messageBytes.Length; i++)
                    {
                        var keyLen = messageBytes[pos++];
                        // A key whose length would run past the end is skipped instead of read.
                        // For example, with pos 8, keyLen 5 and length 12, nothing is read.
                        if (pos + keyLen > messageBytes.Length) continue;

                        // Keys are decoded as UTF-8; after each read, pos moves past the key. For
                        // example, pos 4 with keyLen 3 reads bytes 4 to 6 and leaves pos at 7.
                        var key = Encoding.UTF8.GetString(messageBytes, pos, keyLen);
                        pos += keyLen;

                        Logger.Info($"  [{i}]: '{key}'");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // A failure here is downgraded to a warning, so diagnostics never disrupt message
            // handling.
            Logger.Warning("Failed to log binary diagnostics: " + ex.Message);
        }
    }

    /// <summary>
    /// Logs detailed diagnostics when deserialization fails
    /// </summary>
    private void LogBinaryDiagnosticsOnError(int messageTag, byte[] messageBytes, int? requestId, Exception error)
    {
        // Runs whether or not EnableBinaryDiagnostics is set, because it is called only after a
        // failure in OnReceiveMessage.
        try
        {
            Logger.Error($"=== BINARY DESERIALIZATION ERROR ===");
            Logger.Error($"Tag: {messageTag}; RequestId: {requestId}; Length: {messageBytes.Length}");
            Logger.Error($"Error: " + error.Message);

            // Shows up to 1 000 bytes, twice the normal diagnostic preview, to give more context
            // on errors.
            var hexPreview = Convert.ToHexString(messageBytes.AsSpan(0, Math.Min(1000, messageBytes.Length)));
            Logger.Error($"HEX (first 1000 bytes): " + hexPreview);

            if (messageBytes.Length >= 3)
            {
                var version = messageBytes[0];
                var marker = messageBytes[1];

                Logger.Error($"Version: {version}; Marker: 0x{marker:X2}");

                if ((marker & 0x10) != 0 && messageBytes.Length > 2) // HeaderProperties present
                {
                    var headerCount = messageBytes[2];
                    Logger.Error($"Header property count: {headerCount}");

                    int pos = 3;
                    // Unlike the normal diagnostics, no 10-key cap applies; the loop is bounded
                    // only by the count byte and the buffer length.
                    for (int i = 0; i < headerCount && pos < messageBytes.Length; i++)
                    {
                        var keyLen = messageBytes[pos++];
                        if (pos + keyLen > messageBytes.Length) continue;

                        var key = Encoding.UTF8.GetString(messageBytes, pos, keyLen);
                        pos += keyLen;

                        Logger.Error($"  Header[{i}]: '{key}'");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Swallowed so the original exception in OnReceiveMessage is still logged and
            // rethrown.
            Logger.Warning("Failed to log binary diagnostics on error: " + ex.Message);
        }
    }
}
