// Stands in for the back-office server the app talks to (not in the repo): the host, its hubs and
// the push service, on the project's own server framework (009).

using DraleLix.Common;
using DraleLix.Common.SignalRs;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR;
using TaldeLix.Core.Helpers;
using TaldeLix.Core.Loggers;
using TaldeLix.Models.Server.DynamicMethods;
using TaldeLix.Services.Server.SignalRs;
using TaldeLix.Services.SignalRs;

namespace DraleLixServer;

/// <summary>Reads its level and writers from the Logger section of appsettings.json.</summary>
public class DraleLixServerLogger() : AcLoggerBase("DraleLixServer");

/// <summary>
/// The app's hub (/fbHub): the handler objects answer the tags. Requests run one at a time through
/// the store's gate, so a reply is written from a store that no other request changes meanwhile.
/// </summary>
public class DraleLixHub : CalneToSignalRHubBase<SignalRTags, DraleLixServerLogger>
{
    private readonly DraleLixStore _store;

    public DraleLixHub(IConfiguration configuration, DraleLixServerLogger logger, DraleLixStore store, AcDynamicMethodCallModel<SignalRAttribute>[] handlers)
        : base(configuration, logger)
    {
        _store = store;
        DynamicMethodCallModels.AddRange(handlers);
    }

    protected override async Task ProcessOnReceiveMessage(int messageTag, byte[]? message, int? requestId, Func<string, Task>? notFoundCallback)
    {
        await _store.Gate.WaitAsync();
        try
        {
            DraleLixPushService.CallerConnectionId.Value = GetConnectionId();
            await base.ProcessOnReceiveMessage(messageTag, message, requestId, notFoundCallback);
        }
        finally
        {
            _store.Gate.Release();
        }
    }

    /// <summary>Nobody signs in to the hub here, so there is no user to log for each request.</summary>
    protected override void LogContextUserNameAndId() { }
}

/// <summary>Pushes a change to every client but the one whose request made it.</summary>
public class DraleLixPushService(IHubContext<DraleLixHub, IAcSignalRHubItemServer> hub, DraleLixServerLogger logger)
    : AcSignalRSendToClientService<DraleLixHub, SignalRTags, DraleLixServerLogger>(hub, logger)
{
    public static readonly AsyncLocal<string?> CallerConnectionId = new();

    private readonly IHubContext<DraleLixHub, IAcSignalRHubItemServer> _hub = hub;

    public void SendToOthers(int messageTag, object content)
        => SendMessageToClient(CallerConnectionId.Value is { } caller ? _hub.Clients.AllExcept(caller) : _hub.Clients.All, messageTag, content).Forget();
}

public static class DraleLixServerApp
{
    /// <summary>
    /// Builds the server (not started): the URL comes from the configuration (Urls in
    /// appsettings.json, or the urls argument, e.g. ["--urls", "http://127.0.0.1:0"]); the data
    /// from seed.json beside this assembly.
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.AddSignalR(options =>
        {
            options.ClientTimeoutInterval = TimeSpan.FromSeconds(180);
            options.KeepAliveInterval = TimeSpan.FromSeconds(15);
            options.MaximumReceiveMessageSize = 32 * 1024 * 1024;
        });

        var store = DraleLixStore.Load(Path.Combine(Path.GetDirectoryName(typeof(DraleLixServerApp).Assembly.Location)!, "seed.json"));
        builder.Services.AddSingleton(store);
        builder.Services.AddSingleton<DraleLixServerLogger>();
        builder.Services.AddSingleton<DraleLixPushService>();
        builder.Services.AddSingleton(services => new AcDynamicMethodCallModel<SignalRAttribute>[]
        {
            new(new ShippingHandlers(store)),
            new(new OrderHandlers(store, services.GetRequiredService<DraleLixPushService>())),
            new(new StockTakingHandlers(store)),
        });

        var app = builder.Build();
        app.MapHub<DraleLixHub>("/" + DraleLixConstClient.DefaultHubName, options =>
        {
            options.Transports = HttpTransportType.WebSockets;
            options.AllowStatefulReconnects = true;
        });
        app.MapHub<AcLoggerSignalRHub<DraleLixServerLogger>>("/" + DraleLixConstClient.LoggerHubName);
        app.MapGet("/Admin/FileManager/ImageTextExtraction", () => Results.Content(ImageTextExtractionPage, "text/html; charset=utf-8"));
        return app;
    }

    /// <summary>The "Ai process" window's page; the stand-in runs no text extraction.</summary>
    private const string ImageTextExtractionPage = """
        <!DOCTYPE html>
        <html><head><meta charset="utf-8"><title>Image text extraction</title></head>
        <body>
        <h3>Image text extraction</h3>
        <p>This is the stand-in back-office server: it does not read shipping documents from images.</p>
        <p>Add the documents and their items in the shipping documents and shipping items grids.</p>
        </body></html>
        """;
}
