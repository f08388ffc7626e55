/*
 * In-process SignalR server and client helpers for the service tests. ServerFixture starts a slim
 * Kestrel app on the SignalRTests:Url address with TestHub over WebSockets only and the logger
 * hub, then records the address actually bound. Connect makes a new TestClient on each call and
 * remembers it, and DisposeAsync stops every client before the app. TestHub dispatches incoming
 * tags to Handler's [SignalR] methods, and TestClient turns each incoming message tag into an
 * awaitable task so a test can wait for what the server sends. ItemDataSource and TestSendService
 * wrap the library's client data source and server push service for these tags.
 */
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using TaldeLix.Core.Enums;
using TaldeLix.Core.Interfaces;
using TaldeLix.Core.Loggers;
using TaldeLix.Entities.LogItems;
using TaldeLix.Models.Server.DynamicMethods;
using TaldeLix.Services.Server.SignalRs;
using TaldeLix.Services.SignalRs;
using LogLevel = TaldeLix.Core.Loggers.LogLevel;

namespace TaldeLix.Services.Tests;

public class Item : IId<int>
{
    public int Id { get; set; }
    public string? Name { get; set; }
}

public class TestTags : AcSignalRTags
{
    /// <summary>
    /// Unknown, Broadcasted and Pushed have no handler method; Broadcasted appears only as the
    /// second tag in Broadcast's attribute.
    /// </summary>
    public const int GetAll = 1, GetAllByIds = 2, GetById = 3, Post = 4, Throws = 5, Add = 6, Broadcast = 7, Broadcasted = 8, Pushed = 9, Unknown = 99;
}

/// <summary>The handler object the hub maps by its [SignalR(tag)] methods.</summary>
public class Handler
{
    [SignalR(TestTags.GetAll)] public List<Item> GetAll() => [new() { Id = 1, Name = "a" }, new() { Id = 2, Name = "b" }];
    /// <summary>
    /// Two parameters, so dispatch must bind more than one argument in order.
    /// </summary>
    [SignalR(TestTags.GetAllByIds)] public List<Item> GetAllByIds(int first, int second) => [new() { Id = first }, new() { Id = second }];
    [SignalR(TestTags.GetById)] public Item GetById(int id) => new() { Id = id, Name = "item" + id };
    /// <summary>
    /// The reply differs from the input, e.g. Id 3, Name "x" comes back as 30, "x!", so a test can
    /// tell a handled reply from an echo.
    /// </summary>
    [SignalR(TestTags.Post)] public Item Post(Item item) => new() { Id = item.Id * 10, Name = item.Name + "!" };
    /// <summary>
    /// Always throws, so tests can observe how a failing handler is reported.
    /// </summary>
    [SignalR(TestTags.Throws)] public Item Throws(int id) => throw new InvalidOperationException("handler failed");
    /// <summary>
    /// Task.Yield makes the handler finish asynchronously, so Task&lt;Item&gt; results are awaited
    /// before being sent.
    /// </summary>
    [SignalR(TestTags.Add)] public async Task<Item> Add(Item item) { await Task.Yield(); item.Id = 1000; return item; }
    /// <summary>
    /// Beside its own tag, the attribute carries the Broadcasted tag and SendToClientType.Others
    /// for the upper-cased reply.
    /// </summary>
    [SignalR(TestTags.Broadcast, TestTags.Broadcasted, SendToClientType.Others)] public string Broadcast(string text) => text.ToUpperInvariant();
}

public class MemoryLogItemWriter(AppType appType, LogLevel logLevel, string? categoryName) : AcLogItemWriterBase<AcLogItemClient>(appType, logLevel, categoryName)
{
    public static readonly ConcurrentQueue<AcLogItemClient> Items = new();
    /// <summary>
    /// Static queue shared by every writer and test in the process.
    /// </summary>
    protected override void WriteLogItemCallback(AcLogItemClient logItem) => Items.Enqueue(logItem);
}

public class TestLogger() : AcLoggerBase("Tests");

public class TestHub : CalneToSignalRHubBase<TestTags, TestLogger>
{
    public TestHub(IConfiguration configuration, TestLogger logger) : base(configuration, logger)
        => DynamicMethodCallModels.Add(new AcDynamicMethodCallModel<SignalRAttribute>(new Handler()));
}

public class TestSendService(IHubContext<TestHub, IAcSignalRHubItemServer> hub, TestLogger logger)
    : AcSignalRSendToClientService<TestHub, TestTags, TestLogger>(hub, logger);

public class ItemDataSource(AcSignalRClientBase client)
    : AcSignalRDataSource<Item, int, List<Item>>(client, new SignalRCrudTags(TestTags.GetAll, TestTags.GetById, TestTags.Add, 0, 0));

public class TestClient(string fullHubName) : AcSignalRClientBase(fullHubName, new TestLogger())
{
    private readonly ConcurrentDictionary<int, TaskCompletionSource<byte[]>> _received = new();

    /// <summary>
    /// GetOrAdd lets waiting and receiving happen in either order, since whichever comes first
    /// creates the tag's completion source; after 10 seconds without a message WaitAsync throws a
    /// TimeoutException.
    /// </summary>
    public Task<byte[]> Received(int messageTag) => _received.GetOrAdd(messageTag, _ => new()).Task.WaitAsync(TimeSpan.FromSeconds(10));

    protected override Task MessageReceived(int messageTag, byte[] messageBytes)
    {
        // TrySetResult keeps only the first message per tag; later ones with the same tag are
        // ignored.
        _received.GetOrAdd(messageTag, _ => new()).TrySetResult(messageBytes);
        return Task.CompletedTask;
    }
}

/// <summary>
/// Kestrel on the loopback address of the settings (port 0: a free one), with the test hub and the logger hub.
/// </summary>
public sealed class ServerFixture : IAsyncLifetime
{
    public WebApplication App = null!;
    public string BaseUrl = null!;

    public async Task InitializeAsync()
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls(builder.Configuration["SignalRTests:Url"]!);
        builder.Logging.ClearProviders();
        builder.Services.AddSignalR(options =>
        {
            // A long client timeout and a 32 * 1024 * 1024 = 33,554,432-byte receive limit keep
            // slow tests and large payloads from breaking the connection.
            options.ClientTimeoutInterval = TimeSpan.FromSeconds(180);
            options.MaximumReceiveMessageSize = 32 * 1024 * 1024;
        });
        builder.Services.AddSingleton<TestLogger>();
        // Registered so tests can resolve it from App.Services and push messages through it.
        builder.Services.AddSingleton<TestSendService>();

        App = builder.Build();
        App.MapHub<TestHub>("/testHub", o => o.Transports = HttpTransportType.WebSockets);
        // No transport limit is set for the logger hub, unlike TestHub.
        App.MapHub<AcLoggerSignalRHub<TestLogger>>("/loggerHub");
        await App.StartAsync();

        BaseUrl = App.Services.GetRequiredService<Microsoft.AspNetCore.Hosting.Server.IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
    }

    /// <summary>
    /// A concurrent bag, so Connect can run from several tests at once.
    /// </summary>
    private readonly ConcurrentBag<TestClient> _clients = [];

    public async Task<TestClient> Connect()
    {
        var client = new TestClient(BaseUrl + "/testHub");
        _clients.Add(client);
        await client.StartConnection();
        return client;
    }

    public async Task DisposeAsync()
    {
        // Clients are stopped before the app is disposed, while the server is still listening.
        foreach (var client in _clients) await client.StopConnection();
        await App.DisposeAsync();
    }
}
