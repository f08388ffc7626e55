using AngleSharp.Dom;
using DraleLix.Common.Entities;
using DraleLix.Common.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Orders;
using SyvaTra.Shared.Components;
using SyvaTra.Shared.Layout;
using SyvaTra.Shared.Pages;
using SyvaTra.Shared.Services.SignalRs;

namespace SyvaTra.Tests;

/// <summary>
/// Each test gets a server stand-in of its own (the steps change the seed orders) and one or two
/// users, each a session of its own on /MeasuringOut. Today: 1001 (nobody measures it), 1002 (the
/// measurer's, Cucumber 4 of 8 trays weighed); yesterday: 1003 (the measurer's, weighed).
/// </summary>
public class MeasuringOutTests : IAsyncLifetime
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets a new server, which
    /// InitializeAsync starts.
    /// </summary>
    private readonly ServerFixture _server = new();
    private readonly List<User> _users = [];
    /// <summary>
    /// This class is not an AppContext, so it reads the protected wait through User.Timeout.
    /// </summary>
    private static readonly TimeSpan Wait = User.Timeout;

    public Task InitializeAsync() => _server.InitializeAsync();

    public async Task DisposeAsync()
    {
        // Users go first, so their sessions end while the server they talk to is still running.
        foreach (var user in _users) await user.DisposeAsync();
        await _server.DisposeAsync();
    }

    private async Task<User> OpenAsync(string email, string password)
    {
        // A new context per user keeps its LoggedInModel and client apart from the other users'.
        var user = new User(_server);
        _users.Add(user);
        await user.OpenAsync(email, password);
        return user;
    }

    private Task<User> MeasurerAsync() => OpenAsync("measurer@example.com", "measurer123");
    private Task<User> RevisorAsync() => OpenAsync("revisor@example.com", "revisor123");

    public sealed class User(ServerFixture server) : AppContext(server)
    {
        public static TimeSpan Timeout => Wait;
        public IRenderedComponent<MainLayout> Cut { get; private set; } = null!;
        public DraleLixSignalRClient Client => Services.GetRequiredService<DraleLixSignalRClient>();
        public List<string> Cards => Cut.FindAll(".mg-card h6").Select(x => x.TextContent).ToList();
        public IReadOnlyList<IRenderedComponent<PalletItemComponent<OrderItemPallet>>> Pallets => Cut.FindComponents<PalletItemComponent<OrderItemPallet>>();
        /// <summary>
        /// Matches the trimmed text exactly, and throws if no button has it.
        /// </summary>
        public IElement Button(string text) => Cut.FindAll("button").First(x => x.TextContent.Trim() == text);
        /// <summary>
        /// Throws unless exactly one h5 holds the product name.
        /// </summary>
        public IElement Header(string product) => Cut.FindAll("h5").Single(x => x.TextContent.Contains(product));

        public async Task OpenAsync(string email, string password)
        {
            var login = await LogInAsync(email, password);
            login.WaitForAssertion(() => Assert.True(LoggedInModel.IsLoggedIn), Wait);
            Reload();
        }

        public void Reload()
        {
            // A new render of the layout and page, used after login and to see the state loaded
            // afresh.
            Cut = RenderPage<MeasuringOut>("/MeasuringOut");
            Cut.WaitForAssertion(() => Assert.NotEmpty(Cards), Wait);
        }

        public Task ClickAsync(string text) => Cut.InvokeAsync(() => Button(text).Click());

        /// <summary>Opens the order from its card on the measuring tab and the product's item in it.</summary>
        public async Task OpenOrderAsync(string number, string? product = null)
        {
            // With no cards shown, the order view is open, and that button brings the card list
            // back.
            if (Cut.FindAll(".mg-card").Count == 0) await ClickAsync("Napi feladatok");
            // Each card carries the order number in its id.
            await Cut.InvokeAsync(() => Cut.Find($"#mg-card-{number}").Click());
            // The loading panel shows until the order's status and the user's access are read.
            Cut.WaitForAssertion(() => Assert.True(Cut.FindAll("#cbOrders").Count == 1 && Cut.FindAll("[role=status]").Count == 0), Wait);
            // Clicking the parent of the product's heading opens that item's pallets.
            if (product != null) await Cut.InvokeAsync(() => Header(product).ParentElement!.Click());
        }

        /// <summary>
        /// A multiple select takes the chosen option values as a string array, and these values are
        /// status numbers.
        /// </summary>
        public Task FilterAsync(params string[] statuses) => Cut.InvokeAsync(() => Cut.Find(".mg-card-filter-panel select").Change(new ChangeEventArgs { Value = statuses }));

        public Task PickDayAsync(int daysAgo) => Cut.InvokeAsync(() => Cut.Find("input[type=date]").Change(DateTime.Today.AddDays(-daysAgo).ToString("yyyy-MM-dd")));

        public async Task ConfirmAsync()
        {
            // Waits for the confirmation dialog, whose first button confirms.
            Cut.WaitForAssertion(() => Cut.Find("[role=alertdialog]"), Wait);
            await Cut.InvokeAsync(() => Cut.Find("[role=alertdialog] button").Click());
        }
    }

    [Fact]
    public async Task The_seed_orders_of_the_picked_day_show_filtered_by_status()
    {
        var measurer = await MeasurerAsync();
        // These are today's cards in the seed; the Cucumber item of 1002 has 4 of its 8 trays
        // weighed.
        Assert.Equal(["#1001", "#1002"], measurer.Cards);
        Assert.Contains("Cucumber — 4/8 rekesz", measurer.Cut.Markup);

        await measurer.PickDayAsync(1);
        measurer.Cut.WaitForAssertion(() => Assert.Equal(["#1003"], measurer.Cards), Wait);

        // Options: NotStarted, Started, Finnished, Audited; 1003 is weighed.
        await measurer.FilterAsync("0", "1");
        Assert.Empty(measurer.Cards);
        await measurer.FilterAsync("2");
        Assert.Equal(["#1003"], measurer.Cards);
    }

    [Fact]
    public async Task Starting_makes_the_user_the_owner_and_another_measuring_user_is_refused()
    {
        var measurer = await MeasurerAsync();
        var revisor = await RevisorAsync();

        await revisor.OpenOrderAsync("1001");
        await revisor.ClickAsync("Indítás");
        await revisor.ConfirmAsync();

        revisor.Cut.WaitForAssertion(() => Assert.Contains("Indította", revisor.Cut.Markup), Wait);
        // The revisor's customer id in the seed is 12, and starting stores the starter as
        // MeasurementOwnerId.
        Assert.Equal(12, (await revisor.Client.GetOrderDtoById(1001)).MeasurementOwnerId);
        await measurer.OpenOrderAsync("1001");
        measurer.Cut.WaitForAssertion(() => Assert.Contains("A mérés már folyamatban", measurer.Cut.Find("[role=alertdialog]").TextContent), Wait);
        // The other measuring user gets the dialog and the notice, and sees no pallets.
        Assert.Contains("Jelenleg más felhasználó végzi a mérést", measurer.Cut.Markup);
        Assert.Empty(measurer.Pallets);
    }

    [Fact]
    public async Task A_saved_pallet_updates_the_items_totals_and_status_and_an_average_outside_the_threshold_shows_as_invalid()
    {
        var measurer = await MeasurerAsync();
        await measurer.OpenOrderAsync("1002", "Cucumber");
        await measurer.ClickAsync("Új sor");
        // The new row is the second pallet editor, after the one already weighed.
        var pallet = measurer.Pallets[1];

        // 4 trays of 0.4 kg on a 25 kg pallet: 33 kg net, 8.3 kg a tray against the product's 6 kg (10 %).
        foreach (var (input, value) in new[] { (0, "25"), (2, "4"), (3, "59.6") })
            await pallet.InvokeAsync(() => pallet.FindAll("input")[input].Change(value));
        await pallet.InvokeAsync(() => pallet.Find("button").Click());

        measurer.Cut.WaitForAssertion(() => Assert.True(pallet.Instance.PalletItem.Id > 0), Wait);
        var item = pallet.Instance.PalletItem.OrderItemDto!;
        // The seed pallet's 4 trays and 25 kg net plus this pallet's 4 trays and 33 kg give 8
        // trays and 58 kg. That is 7.25 kg a tray, more than 10 % off 6 kg.
        Assert.Equal((8, 58.0, MeasuringStatus.Finnished), (item.TrayQuantity, item.NetWeight, item.MeasuringStatus));
        Assert.Contains("Rekesz: 8 db", measurer.Cut.Markup);
        // text-warning marks an average outside the threshold.
        Assert.Equal("text-warning", measurer.Header("Cucumber").ClassName);
        Assert.Equal(2, (await measurer.Client.GetOrderItemDtoById(item.Id)).OrderItemPallets.Count);

        // Saving a changed gross updates the same pallet: 51.6 − 25 − 1.6 = 25 net, 50 in all, so
        // 6.25 kg a tray, within 0.6 kg of 6.
        await pallet.InvokeAsync(() => pallet.FindAll("input")[3].Change("51.6"));
        await pallet.InvokeAsync(() => pallet.Find("button").Click());
        measurer.Cut.WaitForAssertion(() => Assert.Equal("text-success", measurer.Header("Cucumber").ClassName), Wait);
        Assert.Contains("Net: 50 kg", measurer.Cut.Markup);
    }

    [Fact]
    public async Task A_revisors_approval_marks_the_pallet_audited_on_the_measurers_page_too()
    {
        var measurer = await MeasurerAsync();
        await measurer.OpenOrderAsync("1002", "Cucumber");
        var revisor = await RevisorAsync();
        await revisor.OpenOrderAsync("1002", "Cucumber");

        await revisor.ClickAsync("Jóváhagy");
        await revisor.ConfirmAsync();

        // The approval reaches the measurer's open page without a reload, and an audited pallet is
        // no longer editable.
        measurer.Cut.WaitForAssertion(() => Assert.True(measurer.Pallets[0].Instance.PalletItem.IsAudited), Wait);
        Assert.False(measurer.Pallets[0].Instance.Editable);
        // Button throws when no button has the text, so this checks that the label changed after
        // the approval.
        Assert.NotNull(revisor.Button("Jóváhagyva"));
        Assert.Equal(12, (await revisor.Client.GetOrderItemPalletById(revisor.Pallets[0].Instance.PalletItem.Id)).RevisorId);
    }

    [Fact]
    public async Task Closing_completes_a_measured_order_and_the_page_refuses_an_unmeasured_one()
    {
        var revisor = await RevisorAsync();
        await revisor.OpenOrderAsync("1002");
        // 1002 is not fully weighed, and clicking must open no dialog.
        Assert.True(revisor.Button("Lezárás").HasAttribute("disabled"));
        await revisor.ClickAsync("Lezárás");
        Assert.Empty(revisor.Cut.FindAll("[role=alertdialog]"));

        // Picking yesterday and going back to the list shows 1003.
        await revisor.PickDayAsync(1);
        await revisor.ClickAsync("Napi feladatok");
        revisor.Cut.WaitForAssertion(() => Assert.Equal(["#1003"], revisor.Cards), Wait);
        await revisor.OpenOrderAsync("1003", "Pepper");
        await revisor.ClickAsync("Jóváhagy");
        await revisor.ConfirmAsync();
        // The close button is enabled once the pallet is approved.
        revisor.Cut.WaitForAssertion(() => Assert.False(revisor.Button("Lezárás").HasAttribute("disabled")), Wait);
        await revisor.ClickAsync("Lezárás");
        await revisor.ConfirmAsync();

        revisor.Cut.WaitForAssertion(() => Assert.True(revisor.Button("Lezárva").HasAttribute("disabled")), Wait);
        var (closed, open) = (await revisor.Client.GetOrderDtoById(1003), await revisor.Client.GetOrderDtoById(1002));
        // Closing completes 1003 and records the revisor as its RevisorId, while 1002 stays
        // Pending.
        Assert.Equal((OrderStatus.Complete, 12), (closed.OrderStatus, closed.RevisorId));
        Assert.Equal(OrderStatus.Pending, open.OrderStatus);

        // After a reload the closed order is listed under its status.
        revisor.Reload();
        await revisor.PickDayAsync(1);
        // 3 is Audited. A complete order is listed there, just as the order DTO reports a complete
        // order as Audited.
        await revisor.FilterAsync("3");
        revisor.Cut.WaitForAssertion(() => Assert.Equal(["#1003"], revisor.Cards), Wait);
        Assert.Equal("Lezárva", revisor.Cut.Find(".mg-card .badge").TextContent.Trim());
    }

    [Fact]
    public async Task Starting_and_weighing_in_another_session_update_the_open_page_and_starting_raises_the_toast()
    {
        var revisor = await RevisorAsync();
        await revisor.OpenOrderAsync("1002");
        // Before the start, the option has no status prefix, only a leading space before the time.
        Assert.Contains(" 9:00 - Bistro Kft", revisor.Cut.FindAll("#cbOrders option").Select(x => x.TextContent));

        var measurer = await MeasurerAsync();
        await measurer.OpenOrderAsync("1001");
        await measurer.ClickAsync("Indítás");
        measurer.Cut.WaitForAssertion(() => Assert.Contains("Indította", measurer.Cut.Markup), Wait);

        // The revisor's open list gains the bracketed status prefix for 1001 without a reload.
        revisor.Cut.WaitForAssertion(() => Assert.Contains("[FOLYAMATBAN] 9:00 - Bistro Kft", revisor.Cut.FindAll("#cbOrders option").Select(x => x.TextContent)), Wait);
        revisor.Cut.WaitForAssertion(() => Assert.Contains("Mérés elindítva: 1001", revisor.Cut.Find(".order-notification-toast").TextContent), Wait);
        // The toast shows only in the other session, not on the page that started the measuring.
        Assert.Empty(measurer.Cut.FindAll(".order-notification-toast"));

        await measurer.Cut.InvokeAsync(() => measurer.Header("Apple juice").ParentElement!.Click());
        var pallet = measurer.Pallets.Single();
        // The button reads Módosít after each save, so the second pass changes the stored pallet
        // instead of adding one.
        foreach (var trays in new[] { "10", "12" }) // saved, then changed
        {
            await pallet.InvokeAsync(() => pallet.Find("input").Change(trays));
            await pallet.InvokeAsync(() => pallet.Find("button").Click());
            measurer.Cut.WaitForAssertion(() => Assert.Equal("Módosít", pallet.Find("button").TextContent), Wait);
        }
        await revisor.ClickAsync("Napi feladatok");
        // 12/12 shows that the changed count replaced the first one in the item's total.
        revisor.Cut.WaitForAssertion(() => Assert.Contains("Apple juice 1L — 12/12 rekesz", revisor.Cut.Find("#mg-card-1001").TextContent), Wait);
    }
}
