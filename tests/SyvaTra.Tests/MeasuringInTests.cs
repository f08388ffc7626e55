using AngleSharp.Dom;
using DraleLix.Common.Entities;
using DraleLix.Common.Enums;
using Microsoft.Extensions.DependencyInjection;
using SyvaTra.Shared.Components;
using SyvaTra.Shared.Layout;
using SyvaTra.Shared.Pages;
using SyvaTra.Shared.Services.SignalRs;

namespace SyvaTra.Tests;

public class MeasuringInTests(ServerFixture server) : AppContext(server), IClassFixture<ServerFixture>
{
    private static List<string> Cards(IRenderedComponent<MainLayout> cut) => cut.FindAll(".mg-card h6").Select(x => x.TextContent).ToList();

    private static IReadOnlyList<IRenderedComponent<PalletItemComponent<ShippingItemPallet>>> Pallets(IRenderedComponent<MainLayout> cut)
        => cut.FindComponents<PalletItemComponent<ShippingItemPallet>>();

    /// <summary>Logs the measuring user in (the layout shows pages to a logged-in user only) and renders the page with today's shipments.</summary>
    private async Task<IRenderedComponent<MainLayout>> RenderMeasuringInAsync()
    {
        // Each test has a fresh context and so starts logged out; a second call within the same
        // test skips the login.
        if (!LoggedInModel.IsLoggedIn)
        {
            var login = await LogInAsync("measurer@example.com", "measurer123");
            login.WaitForAssertion(() => Assert.True(LoggedInModel.IsLoggedIn), Wait);
        }
        var cut = RenderPage<MeasuringIn>("/MeasuringIn");
        // The list loads asynchronously, and the shipment of today in the seed marks it as loaded.
        cut.WaitForAssertion(() => Assert.Contains("ABC-123", Cards(cut)), Wait);
        return cut;
    }

    private static async Task PickDayAsync(IRenderedComponent<MainLayout> cut, int daysFromToday, string licencePlate)
    {
        // A date input takes its value as yyyy-MM-dd.
        await cut.InvokeAsync(() => cut.Find("input[type=date]").Change(DateTime.Today.AddDays(daysFromToday).ToString("yyyy-MM-dd")));
        cut.WaitForAssertion(() => Assert.Equal([licencePlate], Cards(cut)), Wait);
    }

    /// <summary>Opens the seed shipment of the day from its card and picks the item of the product.</summary>
    private async Task<IRenderedComponent<MainLayout>> OpenItemAsync(string product, int daysFromToday = 0, string licencePlate = "ABC-123")
    {
        var cut = await RenderMeasuringInAsync();
        if (daysFromToday != 0) await PickDayAsync(cut, daysFromToday, licencePlate);
        await cut.InvokeAsync(() => cut.Find(".mg-card").Click());
        await PickItemAsync(cut, product);
        return cut;
    }

    private static async Task PickItemAsync(IRenderedComponent<MainLayout> cut, string product)
    {
        // The first option is skipped, so the value sent is the product's index among the
        // remaining options, or -1 if no option matches.
        var index = cut.FindAll("#cbShippingItem option").Skip(1).ToList().FindIndex(x => x.TextContent == product);
        await cut.InvokeAsync(() => cut.Find("#cbShippingItem").Change(index.ToString()));
        // Once the pick has rendered, the item's heading (the last h3) ends with ". " and the
        // product name.
        cut.WaitForAssertion(() => Assert.EndsWith($". {product}", cut.FindAll("h3").Last().TextContent.Trim()), Wait);
    }

    /// <summary>Types the values into the pallet's inputs (in their order on the form) one after the other.</summary>
    private static async Task WeighAsync(IRenderedComponent<PalletItemComponent<ShippingItemPallet>> pallet, params (int input, string value)[] values)
    {
        // Each change is awaited before the next, so the editor rerenders with one value before it
        // gets the next.
        foreach (var (input, value) in values)
            await pallet.InvokeAsync(() => pallet.FindAll("input")[input].Change(value));
    }

    [Fact]
    public async Task The_page_lists_the_shipments_of_the_chosen_day_and_filters_them_by_status()
    {
        var cut = await RenderMeasuringInAsync();
        Assert.Equal(["ABC-123"], Cards(cut));
        Assert.Contains("Tomato — 0/40 rekesz", cut.Markup);

        await PickDayAsync(cut, -1, "XYZ-987");

        // One of its item's two pallets is weighed in the seed. Filter options: NotStarted, Started, Finnished.
        Assert.Contains("Folyamatban", cut.Find(".mg-card .badge").TextContent);
        // 0 and 2 are NotStarted and Finnished. The partly weighed shipment is Started, so it is
        // filtered out here and shows again under 1.
        await cut.InvokeAsync(() => cut.Find(".mg-card-filter-panel select").ChangeAsync(new() { Value = new[] { "0", "2" } }));
        Assert.Empty(Cards(cut));
        await cut.InvokeAsync(() => cut.Find(".mg-card-filter-panel select").ChangeAsync(new() { Value = new[] { "1" } }));
        Assert.Equal(["XYZ-987"], Cards(cut));
    }

    [Theory]
    [InlineData("Cucumber", 4, 30, 232.0, 195.0)]
    [InlineData("Apple juice 1L", 1, 60, 0.0, 0.0)]
    public async Task Saving_a_valid_pallet_stores_it_and_measures_the_item(string product, int inputs, int trays, double gross, double net)
    {
        var cut = await OpenItemAsync(product);
        var pallet = Pallets(cut).Single();
        // A weighed product gets four inputs; a product counted only gets one (trays), and its
        // weights stay 0.
        Assert.Equal(inputs, pallet.FindAll("input").Count);
        Assert.Equal(MeasuringStatus.NotStarted, pallet.Instance.PalletItem.ShippingItem!.MeasuringStatus);

        // Pallet weight and tare come from the item's pallet and product (25 kg, 0.4 kg a tray).
        await WeighAsync(pallet, inputs == 1 ? [(0, trays.ToString())] : [(2, trays.ToString()), (3, gross.ToString())]);
        Assert.Contains($"Rekesz: {trays} db", cut.Markup);
        await cut.InvokeAsync(() => pallet.Find("button").Click());

        // The save is done once the pallet has an id from the server.
        cut.WaitForAssertion(() => Assert.True(Pallets(cut).Single().Instance.PalletItem.Id > 0), Wait);
        var item = Pallets(cut).Single().Instance.PalletItem.ShippingItem!;
        Assert.Equal((MeasuringStatus.Finnished, trays, net, gross), (item.MeasuringStatus, item.MeasuredQuantity, item.MeasuredNetWeight, item.MeasuredGrossWeight));
        Assert.Contains("Módosít", pallet.Markup);
        await cut.InvokeAsync(() => cut.FindAll("[role=tablist] button")[0].Click());
        // The shipment keeps the badge of a started one while its other items are not measured.
        Assert.Contains("Folyamatban", cut.Find(".mg-card .badge").TextContent);

        // A fresh render reads the pallet back from the server with the same id and values.
        var again = Pallets(await OpenItemAsync(product)).Single().Instance.PalletItem;
        Assert.Equal((item.ShippingItemPallets!.Single().Id, trays, net, true), (again.Id, again.TrayQuantity, again.NetWeight, again.ShippingItem!.IsMeasured));
    }

    [Fact]
    public async Task Measuring_the_last_item_of_a_shipment_finishes_it_and_drops_it_from_the_not_measured_ones()
    {
        var cut = await OpenItemAsync("Tomato", -2, "DEF-456");
        var pallet = Pallets(cut).Single();
        await WeighAsync(pallet, (2, "20"), (3, "135"));
        await cut.InvokeAsync(() => pallet.Find("button").Click());
        cut.WaitForAssertion(() => Assert.True(Pallets(cut).Single().Instance.PalletItem.Id > 0), Wait);

        await cut.InvokeAsync(() => cut.FindAll("[role=tablist] button")[0].Click());
        // With Tomato saved, that day's shipment shows the finished badge and leaves the server's
        // list of shipments not measured.
        Assert.Contains("Kész", cut.Find(".mg-card .badge").TextContent);
        var notMeasured = await Services.GetRequiredService<DraleLixSignalRClient>().GetNotMeasuredShippings();
        // Ordered, so the check does not depend on the order in which the server returns them.
        Assert.Equal(["ABC-123", "XYZ-987"], notMeasured!.Select(x => x.LicencePlate).Order());
    }

    [Fact]
    public async Task A_pallet_without_trays_cannot_be_saved_and_nothing_is_stored()
    {
        // A pallet weighed and left unsaved on another item must not lend its save button to the next item's pallet.
        var cut = await OpenItemAsync("Cucumber");
        await WeighAsync(Pallets(cut)[0], (2, "30"), (3, "232"));
        Assert.False(Pallets(cut)[0].Find("button").HasAttribute("disabled"));
        await PickItemAsync(cut, "Tomato");
        var pallet = Pallets(cut)[0];
        Assert.True(pallet.Find("button").HasAttribute("disabled"));

        await WeighAsync(pallet, (3, "160"));
        // Gross alone, with no trays, is not enough to save.
        Assert.True(pallet.Find("button").HasAttribute("disabled"));

        // 20 kg gross on a 25 kg pallet with 20 trays of 0.5 kg: the page marks the net weight and the fields it comes from.
        await WeighAsync(pallet, (2, "20"), (3, "20"));
        Assert.Contains("-15 kg.", pallet.Markup);
        Assert.Equal(4, pallet.FindAll("label.text-danger").Count);
        Assert.True(pallet.Find("button").HasAttribute("disabled"));

        var stored = await Services.GetRequiredService<DraleLixSignalRClient>().GetShippingItemById(pallet.Instance.PalletItem.ShippingItemId);
        // The server holds no pallet for the Tomato item, which stays NotStarted.
        Assert.Empty(stored.ShippingItemPallets!);
        Assert.Equal(MeasuringStatus.NotStarted, stored.MeasuringStatus);
    }
}
