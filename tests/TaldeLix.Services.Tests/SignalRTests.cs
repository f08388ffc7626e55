/*
 * Runs SignalR client calls against a test server that xUnit's class fixture shares across every
 * test in the class, and each test opens its own connections with server.Connect. Requests go out
 * by tag and come back as typed answers from the server's handlers. Pushes from a service or from
 * another client arrive through client.Received as binary-serialized SignalResponseDataMessage
 * values. An ItemDataSource wraps a connection to load, track and save items, and a client log
 * writer sends log items to the logger hub, where the test finds them in
 * MemoryLogItemWriter.Items.
 */
using Microsoft.Extensions.DependencyInjection;
using TaldeLix.Core.Enums;
using TaldeLix.Core.Loggers;
using TaldeLix.Core.Serializers.Jsons;
using TaldeLix.Services.Loggers;
using TaldeLix.Services.Server.SignalRs;
using TaldeLix.Services.SignalRs;

namespace TaldeLix.Services.Tests;

public class SignalRTests(ServerFixture server) : IClassFixture<ServerFixture>
{
    /// <summary>
    /// Every awaited reply is bounded by this limit, so a lost answer fails the test with a timeout
    /// instead of hanging it.
    /// </summary>
    private static readonly TimeSpan Limit = TimeSpan.FromSeconds(10);

    [Fact]
    public async Task Requests_return_the_handlers_typed_answers()
    {
        var client = await server.Connect();

        var all = await client.GetAllAsync<List<Item>>(TestTags.GetAll).WaitAsync(Limit);
        var byIds = await client.GetAllAsync<List<Item>>(TestTags.GetAllByIds, 5, 7).WaitAsync(Limit);
        var byId = await client.GetByIdAsync<Item>(TestTags.GetById, 3).WaitAsync(Limit);
        // The handler changes what it receives: Id 4 comes back as 40 and the name gains an
        // exclamation mark. The assert therefore proves the answer came from the server and is not
        // an echo.
        var posted = await client.PostDataAsync(TestTags.Post, new Item { Id = 4, Name = "x" }).WaitAsync(Limit);

        Assert.Equal(["a", "b"], all.Select(x => x.Name));
        Assert.Equal([5, 7], byIds.Select(x => x.Id));
        Assert.Equal((3, "item3"), (byId.Id, byId.Name));
        Assert.Equal((40, "x!"), (posted.Id, posted.Name));
    }

    [Fact]
    public async Task Unknown_tag_and_throwing_handler_come_back_as_default()
    {
        var client = await server.Connect();

        // Neither an unregistered tag nor a handler that throws reaches the caller as an
        // exception. Both yield null.
        Assert.Null(await client.GetAllAsync<List<Item>>(TestTags.Unknown).WaitAsync(Limit));
        Assert.Null(await client.GetByIdAsync<Item>(TestTags.Throws, 1).WaitAsync(Limit));
    }

    [Fact]
    public async Task Pushes_from_the_service_and_to_other_clients_reach_MessageReceived()
    {
        var client = await server.Connect();
        var other = await server.Connect();

        await server.App.Services.GetRequiredService<TestSendService>().SendMessageToAllClients(TestTags.Pushed, new Item { Id = 8, Name = "pushed" });
        var pushed = (await client.Received(TestTags.Pushed)).DeserializeFromBinary<SignalResponseDataMessage>()!;

        Assert.Equal(AcSerializerType.Json, pushed.DataSerializerType);
        Assert.Equal("pushed", pushed.GetResponseData<Item>()!.Name);

        // The reply to the sender and the push to the other connection both carry the upper-cased
        // text.
        Assert.Equal("HI", await other.PostDataAsync<string, string>(TestTags.Broadcast, "hi").WaitAsync(Limit));
        var broadcasted = (await client.Received(TestTags.Broadcasted)).DeserializeFromBinary<SignalResponseDataMessage>()!;
        Assert.Equal("HI", broadcasted.GetResponseData<string>());
    }

    [Fact]
    public async Task Data_source_loads_and_saves_an_added_item_taking_the_servers_id()
    {
        var dataSource = new ItemDataSource(await server.Connect());
        var saved = new TaskCompletionSource<ItemChangedEventArgs<Item>>();
        // The change callback completes this source. TrySetResult ignores any later call, so a
        // second notification cannot throw.
        dataSource.OnDataSourceItemChanged = e => { saved.TrySetResult(e); return Task.CompletedTask; };

        await dataSource.LoadDataSource();
        Assert.Equal([1, 2], dataSource.Select(x => x.Id));

        var added = new Item { Id = -1, Name = "new" };
        dataSource.Add(added);
        await dataSource.SaveChangesAsync();

        Assert.Equal(TrackingState.Added, (await saved.Task.WaitAsync(Limit)).TrackingState);
        // The added item starts with a negative Id and takes the Id the server assigns on save.
        Assert.Equal(1000, added.Id);
        Assert.Equal([1, 2, 1000], dataSource.Select(x => x.Id));
        Assert.Empty(dataSource.GetTrackingItems());

        // A reload drops a change that was never saved.
        dataSource.Add(new Item { Id = -2, Name = "unsaved" });
        await dataSource.LoadDataSource();
        Assert.Empty(dataSource.GetTrackingItems());
    }

    [Fact]
    public async Task Data_source_reads_a_gzip_json_response()
    {
        var dataSource = new ItemDataSource(await server.Connect());
        var response = new SignalResponseDataMessage(TestTags.GetAll, SignalResponseStatus.Success, new List<Item> { new() { Id = 5, Name = "json" } }, AcJsonSerializerOptions.Default);

        // The response was built with JSON options, so the data source must choose its reader from
        // DataSerializerType rather than assume binary.
        await dataSource.LoadDataSourceFromResponseData(response.ResponseData, response.DataSerializerType);

        Assert.Equal("json", Assert.Single(dataSource).Name);
    }

    [Fact]
    public async Task Logger_hub_receives_an_item_sent_by_the_client_writer()
    {
        var writer = new AcSignaRClientLogItemWriter(server.BaseUrl + "/loggerHub", AppType.Desktop, LogLevel.Trace);
        var marker = Guid.NewGuid().ToString();

        writer.Write(AppType.Desktop, LogLevel.Warning, marker, "caller", "category", null, null);

        // The marker is a fresh GUID, so only this test's log item can match. The wait returns
        // false if the item never arrives.
        Assert.True(await TaldeLix.Core.Helpers.TaskHelper.WaitToAsync(() => MemoryLogItemWriter.Items.Any(x => x.Text == marker), 10000, 20));
        Assert.Equal(("caller", AppType.Desktop), MemoryLogItemWriter.Items.Where(x => x.Text == marker).Select(x => (x.CallerName, x.AppType)).Single());
        await writer.StopConnection();
    }
}
