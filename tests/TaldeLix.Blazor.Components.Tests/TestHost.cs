/*
 * Hosts a real SignalR hub in-process so a Blazor grid component can be tested against it end to
 * end. HubFixture starts a slim Kestrel app from the ComponentTests:Url setting and maps FruitHub
 * over WebSockets only. It then reads back the address actually bound and connects one TestClient
 * to it; a GridFruit's FruitDataSource talks to the hub through that client. FruitHub registers a
 * FruitHandler whose [SignalR] methods answer the grid's GetAll, Add and Update tags and record
 * what they received in a static queue that tests read afterwards.
 */
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using TaldeLix.Blazor.Components.Components.Grids;
using TaldeLix.Core.Enums;
using TaldeLix.Core.Helpers;
using TaldeLix.Core.Interfaces;
using TaldeLix.Core.Loggers;
using TaldeLix.Models.Server.DynamicMethods;
using TaldeLix.Services.Server.SignalRs;
using TaldeLix.Services.SignalRs;
using LogLevel = TaldeLix.Core.Loggers.LogLevel;

namespace TaldeLix.Blazor.Components.Tests;

public class Fruit : IId<int>
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public DateTime Picked { get; set; }
}

public class FruitTags : AcSignalRTags
{
    /// <summary>
    /// FruitHandler's attributes and GridFruit's constructor both use these constants, so the
    /// grid's requests and the hub's dispatch agree on tag numbers.
    /// </summary>
    public const int GetAll = 20, Add = 25, Update = 26;
}

/// <summary>The hub's [SignalR(tag)] handler object; it remembers what the grid posted.</summary>
public class FruitHandler
{
    /// <summary>
    /// Static because FruitHub's constructor gives every hub instance a new FruitHandler, so only a
    /// static queue outlives a single call; each entry keeps the tag, the id as the grid sent it,
    /// and the name.
    /// </summary>
    public static readonly ConcurrentQueue<(int Tag, int Id, string? Name)> Posted = new();
    /// <summary>
    /// Fixed timestamp put on every fruit GetAll returns, so a test can compare what the grid shows
    /// against a known value.
    /// </summary>
    public static readonly DateTime Picked = new(2024, 5, 3, 14, 30, 0);

    [SignalR(FruitTags.GetAll)] public List<Fruit> GetAll() => [new() { Id = 1, Name = "apple", Picked = Picked }, new() { Id = 2, Name = "pear", Picked = Picked }];
    /// <summary>
    /// The id is recorded before it is overwritten with 500, so a test can compare the id the grid
    /// posted with the one the reply carries back.
    /// </summary>
    [SignalR(FruitTags.Add)] public Fruit Add(Fruit fruit) { Posted.Enqueue((FruitTags.Add, fruit.Id, fruit.Name)); fruit.Id = 500; return fruit; }
    /// <summary>
    /// Unlike Add, the fruit is only recorded and returned unchanged.
    /// </summary>
    [SignalR(FruitTags.Update)] public Fruit Update(Fruit fruit) { Posted.Enqueue((FruitTags.Update, fruit.Id, fruit.Name)); return fruit; }
}

/// <summary>
/// Warning-level client logger, resolved from DI for the hub and created directly for each
/// TestClient.
/// </summary>
public class TestLogger() : AcLoggerBase(AppType.Client, LogLevel.Warning, "Tests");

public class FruitHub : CalneToSignalRHubBase<FruitTags, TestLogger>
{
    /// <summary>
    /// Registering the handler in the constructor gives each hub instance its own FruitHandler,
    /// which is why its shared state lives only in static fields.
    /// </summary>
    public FruitHub(IConfiguration configuration, TestLogger logger) : base(configuration, logger)
        => DynamicMethodCallModels.Add(new AcDynamicMethodCallModel<SignalRAttribute>(new FruitHandler()));
}

public class TestClient(string fullHubName) : AcSignalRClientBase(fullHubName, new TestLogger())
{
    /// <summary>
    /// Messages pushed to this client are dropped; nothing here waits on them.
    /// </summary>
    protected override Task MessageReceived(int messageTag, byte[] messageBytes) => Task.CompletedTask;
}

/// <summary>The grid's data source, made by MgGridBase with (client, tags, context ids) as the app's is.</summary>
public class FruitDataSource(AcSignalRClientBase signalRClient, SignalRCrudTags signalRCrudTags, params object[] contextIds)
    : AcSignalRDataSource<Fruit, int, AcObservableCollection<Fruit>>(signalRClient, signalRCrudTags, contextIds);

/// <summary>A grid derived as the app's grids are, with its message tags set in the constructor.</summary>
public class GridFruit : MgGridBase<FruitDataSource, Fruit, int, TestLogger>
{
    /// <summary>
    /// Setting the tags in the constructor puts them in place before any component parameter or
    /// lifecycle method runs.
    /// </summary>
    public GridFruit()
    {
        GetAllMessageTag = FruitTags.GetAll;
        AddMessageTag = FruitTags.Add;
        UpdateMessageTag = FruitTags.Update;
    }
}

/// <summary>Kestrel on the loopback address of the settings (port 0: a free one) with the fruit hub.</summary>
public sealed class HubFixture : IAsyncLifetime
{
    private WebApplication _app = null!;
    public TestClient Client = null!;

    public async Task InitializeAsync()
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls(builder.Configuration["ComponentTests:Url"]!);
        // Keeps framework log output out of the test run.
        builder.Logging.ClearProviders();
        builder.Services.AddSignalR();
        // Registered so FruitHub's constructor can receive a TestLogger from DI.
        builder.Services.AddSingleton<TestLogger>();
        _app = builder.Build();
        // WebSockets only, so the client cannot fall back to another transport.
        _app.MapHub<FruitHub>("/fruitHub", o => o.Transports = HttpTransportType.WebSockets);
        await _app.StartAsync();

        // With port 0 the real port is known only after StartAsync, from the server's addresses
        // feature; the first listed address is used.
        var baseUrl = _app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        Client = new TestClient(baseUrl + "/fruitHub");
        // One connection is opened here and shared by every test using this fixture.
        await Client.StartConnection();
    }

    public async Task DisposeAsync()
    {
        // The client is stopped first, while the server still listens.
        await Client.StopConnection();
        await _app.DisposeAsync();
    }
}
