using TaldeLix.Core.Extensions;
using TaldeLix.Core.Helpers;
using TaldeLix.Core.Loggers;
using TaldeLix.Core.Serializers.Jsons;
using TaldeLix.Services.SignalRs;
using Microsoft.AspNetCore.SignalR;

namespace TaldeLix.Services.Server.SignalRs;

/// <summary>
/// Base service for sending messages to SignalR clients from outside the Hub (e.g., background services or other Hub-like services).
/// </summary>
public abstract class AcSignalRSendToClientService<TSignalRHub, TSignalRTags, TLogger>
    where TSignalRHub : Hub<IAcSignalRHubItemServer>, IAcSignalRHubServer
    where TSignalRTags : AcSignalRTags
    where TLogger : IAcLoggerBase
{
    private readonly IHubContext<TSignalRHub, IAcSignalRHubItemServer> _signalRHub;
    private readonly IAcLoggerBase _logger;

    /// <summary>
    /// Both dependencies are kept as given; every send goes through the hub context rather than a
    /// live hub instance.
    /// </summary>
    protected AcSignalRSendToClientService(IHubContext<TSignalRHub, IAcSignalRHubItemServer> signalRHub, IAcLoggerBase logger)
    {
        _signalRHub = signalRHub;
        _logger = logger;
    }

    protected IAcLoggerBase Logger => _logger;

    #region Core Implementation

    /// <summary>
    /// Serializes with the JSON default options, unlike the hub, which uses binary serializer
    /// options, so both sides of a tag must agree on the format.
    /// </summary>
    protected virtual async Task SendMessageToClient(IAcSignalRHubItemServer sendTo, int messageTag, object content)
    {
        var response = new SignalResponseDataMessage(
            messageTag, 
            SignalResponseStatus.Success, 
            content, 
            AcJsonSerializerOptions.Default);

        var responseBytes = response.ToBinary();

        // Integer division: a 700-byte payload logs as 0kb, and 2,500 bytes logs as 2kb.
        _logger.Info($"[{responseBytes.Length / 1024}kb] Server sending to client; {ConstHelper.NameByValue<TSignalRTags>(messageTag)}");

        // The request id is always null here because these pushes do not answer a client request.
        await sendTo.OnReceiveMessage(messageTag, responseBytes, null);
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Send a message to all connected clients.
    /// </summary>
    public virtual Task SendMessageToAllClients(int messageTag, object content)
        => SendMessageToClient(_signalRHub.Clients.All, messageTag, content);

    /// <summary>
    /// Send a message to a specific connection ID.
    /// </summary>
    public virtual Task SendMessageToConnection(string connectionId, int messageTag, object content)
        => SendMessageToClient(_signalRHub.Clients.Client(connectionId), messageTag, content);

    /// <summary>
    /// Send a message to multiple specific connection IDs.
    /// </summary>
    public virtual Task SendMessageToConnections(IEnumerable<string> connectionIds, int messageTag, object content)
        => SendMessageToClient(_signalRHub.Clients.Clients(connectionIds), messageTag, content);

    /// <summary>
    /// Send a message to all connections associated with a specific user ID.
    /// </summary>
    public virtual Task SendMessageToUser(string user, int messageTag, object content)
        => SendMessageToClient(_signalRHub.Clients.User(user), messageTag, content);

    /// <summary>
    /// Send a message to multiple users.
    /// </summary>
    public virtual Task SendMessageToUsers(IEnumerable<string> users, int messageTag, object content)
        => SendMessageToClient(_signalRHub.Clients.Users(users), messageTag, content);

    #endregion
}
