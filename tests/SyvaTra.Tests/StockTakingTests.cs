/*
 * Walks the administrator through the StockTaking page. The tests list the seed stock taking's
 * items, measure pallets, read the quantity history, refresh an invalid item, and close the stock
 * taking before starting a new one. Item states are read from the option texts of the #cbProduct2
 * combo, whose prefixes [KÖT], [KÉSZ] and [HIBA] change as pallets are saved. OpenAsync must run
 * first, because it logs in and waits for those options.
 */
using AngleSharp.Dom;
using Microsoft.Extensions.DependencyInjection;
using SyvaTra.Shared.Layout;
using SyvaTra.Shared.Pages;
using SyvaTra.Shared.Services.SignalRs;
using DraleLix.Common.SignalRs;

namespace SyvaTra.Tests;

/// <summary>Each test gets a server stand-in of its own: the steps change the seed stock taking.</summary>
public class StockTakingTests : AppContext, IAsyncLifetime
{
    /// <summary>
    /// Kept only so the server this instance started can be disposed after the test.
    /// </summary>
    private readonly ServerFixture _server;

    /// <summary>
    /// xUnit creates one instance per test, so this constructor starts a new ServerFixture each
    /// time. The private overload passes that one server to both the base constructor and the
    /// field.
    /// </summary>
    public StockTakingTests() : this(Start()) { }
    private StockTakingTests(ServerFixture server) : base(server) => _server = server;

    private static ServerFixture Start()
    {
        var server = new ServerFixture();
        // Initialization runs synchronously because a constructor cannot await, and the base
        // constructor needs a started server.
        server.InitializeAsync().GetAwaiter().GetResult();
        return server;
    }

    /// <summary>
    /// Has nothing to do, since the server is already started in the constructor; DisposeAsync
    /// stops it after the test.
    /// </summary>
    public Task InitializeAsync() => Task.CompletedTask;
    Task IAsyncLifetime.DisposeAsync() => _server.DisposeAsync();

    private DraleLixSignalRClient Client => Services.GetRequiredService<DraleLixSignalRClient>();

    /// <summary>The administrator on /StockTaking, with the seed stock taking's items loaded.</summary>
    private async Task<IRenderedComponent<MainLayout>> OpenAsync()
    {
        var login = await LogInAsync("admin@example.com", "admin123");
        login.WaitForAssertion(() => Assert.True(LoggedInModel.IsLoggedIn), Wait);
        var cut = RenderPage<StockTaking>("/StockTaking");
        // Six options, the blank one plus five items, mean the items have loaded.
        cut.WaitForAssertion(() => Assert.Equal(6, Items(cut).Count), Wait);
        return cut;
    }

    private static List<string> Items(IRenderedComponent<MainLayout> cut) => cut.FindAll("#cbProduct2 option").Select(x => x.TextContent).ToList();

    private static IElement Button(IRenderedComponent<MainLayout> cut, string text) => cut.FindAll("button").First(x => x.TextContent == text);

    /// <summary>
    /// An option's value is its index minus one, skipping the leading blank. For example, [KÖT]
    /// Tomato is at index 5 in the seed list, so "4" is sent. EndsWith matches the product whatever
    /// its status prefix is.
    /// </summary>
    private static Task SelectItemAsync(IRenderedComponent<MainLayout> cut, string product)
        => cut.InvokeAsync(() => cut.Find("#cbProduct2").Change((Items(cut).FindIndex(x => x.EndsWith(product)) - 1).ToString()));

    /// <summary>Picks the product, enters the pallet's values (caption -> value) and saves it.</summary>
    private static async Task MeasureAsync(IRenderedComponent<MainLayout> cut, string product, params (string Caption, string Value)[] values)
    {
        await SelectItemAsync(cut, product);
        // Each value goes into the input of the form row whose label equals the caption exactly.
        foreach (var (caption, value) in values)
            await cut.InvokeAsync(() => cut.FindAll(".measuring-form-layout > div").First(x => x.QuerySelector("label")?.TextContent == caption).QuerySelector("input")!.Change(value));
        await cut.InvokeAsync(() => Button(cut, "Mentés").Click());
        // The save counts as done once the item's option turns to [KÉSZ].
        cut.WaitForAssertion(() => Assert.Contains("[KÉSZ] " + product, Items(cut)), Wait);
    }

    [Fact]
    public async Task The_seed_stock_taking_lists_its_items_with_their_quantities()
    {
        var cut = await OpenAsync();

        // The blank option comes first. Potato starts as [HIBA] and Apple juice 1L as [KÉSZ],
        // while the other three are [KÖT].
        Assert.Equal(["", "[HIBA] Potato", "[KÉSZ] Apple juice 1L", "[KÖT] Cucumber", "[KÖT] Pepper", "[KÖT] Tomato"], Items(cut));
        await SelectItemAsync(cut, "Tomato");
        cut.WaitForAssertion(() => Assert.Contains("Várható rekesz: 90 (80 + 10), Várható net.súly: 400 kg.", cut.Markup), Wait);
    }

    [Fact]
    public async Task A_saved_pallet_sets_the_items_measured_quantity_and_weight_from_all_its_pallets()
    {
        var cut = await OpenAsync();

        await MeasureAsync(cut, "Tomato", ("Rekesz/csomag", "92"), ("Br.súly(kg)", "520"));
        await cut.InvokeAsync(() => Button(cut, "Leltár előzmények").Click());
        cut.WaitForAssertion(() => Assert.Equal(["92", "474"], TomatoMeasured(cut)), Wait); // 520 - 0.5 x 92

        // A second pallet of the item, saved by another client, shows after a reload.
        await Client.PostDataAsync(SignalRTags.AddOrUpdateMeasuredStockTakingItemPallet,
            new DraleLix.Common.Entities.StockTakingItemPallet { StockTakingItemId = 1, TrayQuantity = 10, TareWeight = 0.5, GrossWeight = 60 });
        // The pallet posted directly through the client, for StockTakingItemId 1, must show in the
        // grid after Reload data.
        await cut.InvokeAsync(() => Button(cut, "Reload data").Click());
        // Both pallets are summed: 92 + 10 = 102 trays, and 474 + (60 - 0.5 x 10) = 529 kg net.
        // The totals therefore come from every pallet, not just the last one.
        cut.WaitForAssertion(() => Assert.Equal(["102", "529"], TomatoMeasured(cut)), Wait);
    }

    /// <summary>The measured quantity and net weight of the seed stock taking's Tomato row in the items grid.</summary>
    private static string[] TomatoMeasured(IRenderedComponent<MainLayout> cut)
    {
        // The row is chosen by its second cell being 1 and its fourth being Tomato.
        var cells = cut.FindAll("tbody tr").Select(x => x.Children.Select(c => c.TextContent).ToArray()).Single(x => x[1] == "1" && x[3] == "Tomato");
        return [cells[7], cells[9]];
    }

    [Fact]
    public async Task The_stock_quantity_history_tab_lists_the_changes_with_their_products_also_after_a_reload()
    {
        var cut = await OpenAsync();

        await cut.InvokeAsync(() => Button(cut, "Készlet mennyiség változások").Click());
        cut.WaitForAssertion(() => Assert.Equal(7, cut.FindAll("tbody tr").Count), Wait);
        await cut.InvokeAsync(() => Button(cut, "Reload data").ClickAsync(new()));

        // The reload's handler was awaited, so the count is checked at once; still seven means the
        // reload did not append rows. The Order 998 row must still show Tomato-20.
        Assert.Equal(7, cut.FindAll("tbody tr").Count);
        Assert.Contains(cut.FindAll("tbody tr"), x => x.TextContent.Contains("Tomato-20") && x.TextContent.Contains("Order 998 dispatched"));
    }

    [Fact]
    public async Task Refreshing_an_invalid_item_takes_the_quantity_in_pending_orders()
    {
        var cut = await OpenAsync();

        // Frissítés must turn Potato from [HIBA] to [KÖT]. The expected tray count becomes the
        // bracketed sum, -2 + 3 = 1, and only one measuring form is shown.
        await cut.InvokeAsync(() => Button(cut, "Frissítés").Click());

        cut.WaitForAssertion(() => Assert.Contains("Várható rekesz: 1 (-2 + 3)", cut.Markup), Wait);
        Assert.Contains("[KÖT] Potato", Items(cut));
        Assert.Single(cut.FindAll(".measuring-form-layout"));
    }

    [Fact]
    public async Task Closing_needs_every_required_item_measured_then_a_new_stock_taking_lists_the_products()
    {
        var cut = await OpenAsync();
        // Új stays disabled while the seed stock taking is open.
        Assert.True(Button(cut, "Új").HasAttribute("disabled"));

        await MeasureAsync(cut, "Tomato", ("Rekesz/csomag", "90"), ("Br.súly(kg)", "500"));
        await MeasureAsync(cut, "Cucumber", ("Rekesz/csomag", "58"), ("Br.súly(kg)", "330"));
        // Lezárás is still disabled after two of the three [KÖT] items and becomes enabled after
        // the third. So [HIBA] Potato and the already [KÉSZ] Apple juice are not needed for
        // closing.
        Assert.True(Button(cut, "Lezárás").HasAttribute("disabled"));
        await MeasureAsync(cut, "Pepper", ("Rekesz/csomag", "45"), ("Br.súly(kg)", "180"));
        Assert.False(Button(cut, "Lezárás").HasAttribute("disabled"));

        await cut.InvokeAsync(() => Button(cut, "Lezárás").Click());
        cut.WaitForAssertion(() => Assert.False(Button(cut, "Új").HasAttribute("disabled")), Wait);
        // The server must then hold a single stock taking, and it must be closed.
        Assert.True((await Client.GetStockTakings(false)).Single().IsClosed);

        await cut.InvokeAsync(() => Button(cut, "Új").Click());
        // The new stock taking's #cbProduct combo lists two entries besides its first option, and
        // every item in #cbProduct2 starts as [KÖT].
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("#cbProduct option").Count - 1), Wait);
        Assert.True(Button(cut, "Új").HasAttribute("disabled"));
        Assert.Equal(["", "[KÖT] Apple juice 1L", "[KÖT] Cucumber", "[KÖT] Pepper", "[KÖT] Potato", "[KÖT] Tomato"], Items(cut));
    }
}
