/*
 * Exercises the ShippingsAdmin page end to end. Each test logs in as the administrator, switches
 * tabs and edits rows through the grids' inline forms. It then checks the result twice: on the
 * server through the SignalR client, and in the grid after Reload data. Server writes are
 * confirmed with EventuallyAsync, which polls the client until a condition holds, while the markup
 * is checked with WaitForAssertion. One ServerFixture is shared by all tests of the class, so rows
 * added by one test remain for the next.
 */
using AngleSharp.Dom;
using Microsoft.Extensions.DependencyInjection;
using SyvaTra.Shared.Layout;
using SyvaTra.Shared.Pages;
using SyvaTra.Shared.Services.SignalRs;

namespace SyvaTra.Tests;

public class ShippingsAdminTests(ServerFixture server) : AppContext(server), IClassFixture<ServerFixture>
{
    /// <summary>
    /// Reads the server's data directly through the client resolved from the test's services,
    /// bypassing the page's grids.
    /// </summary>
    private DraleLixSignalRClient Client => Services.GetRequiredService<DraleLixSignalRClient>();

    /// <summary>
    /// Turns every tbody row of every table on the page into one concatenated string, so a
    /// substring check matches a value in any of its cells.
    /// </summary>
    private static List<string> Rows(IRenderedComponent<MainLayout> cut) => cut.FindAll("tbody tr").Select(x => x.TextContent).ToList();

    /// <summary>Logs in as the administrator, opens the page and the tab.</summary>
    private async Task<IRenderedComponent<MainLayout>> OpenTabAsync(string tab, string seedText)
    {
        (await LogInAsync("admin@example.com", "admin123")).WaitForAssertion(() => Assert.True(LoggedInModel.IsLoggedIn), Wait);
        var cut = RenderPage<ShippingsAdmin>("/ShippingsAdmin");
        await ShowTabAsync(cut, tab, seedText);
        return cut;
    }

    private static async Task ShowTabAsync(IRenderedComponent<MainLayout> cut, string tab, string seedText)
    {
        // Waits for the tab button first, since it may not be rendered yet; clicking before that
        // would make First throw.
        cut.WaitForAssertion(() => Assert.Contains(cut.FindAll("[role=tablist] button"), x => x.TextContent == tab), Wait);
        await cut.InvokeAsync(() => cut.FindAll("[role=tablist] button").First(x => x.TextContent == tab).Click());
        // A row containing the seed text confirms that the chosen tab has loaded its grid.
        cut.WaitForAssertion(() => Assert.Contains(Rows(cut), x => x.Contains(seedText)), Wait);
    }

    /// <summary>Clicks the button and waits for its handler (a reload, a save) to finish.</summary>
    private static Task ClickAsync(IRenderedComponent<MainLayout> cut, string text, string selector = "button")
        => cut.InvokeAsync(() => cut.FindAll(selector).Last(x => x.TextContent.Trim() == text).ClickAsync(new()));

    /// <summary>
    /// Last picks the newest matching label in a table cell, which belongs to the open edit form,
    /// and returns the input or select inside it.
    /// </summary>
    private static IElement Editor(IRenderedComponent<MainLayout> cut, string label)
        => cut.FindAll("td > label").Last(x => x.TextContent.StartsWith(label)).QuerySelector("input, select")!;

    /// <summary>Types into the edit form's field, or picks the option of that text when the field is a combo.</summary>
    private static Task SetAsync(IRenderedComponent<MainLayout> cut, string label, string value) => cut.InvokeAsync(() =>
    {
        var editor = Editor(cut, label);
        // A select is set to the value attribute of the option whose text matches, because the
        // select's value is that attribute and not the shown text.
        editor.Change(editor.TagName == "SELECT" ? editor.QuerySelectorAll("option").First(x => x.TextContent == value).GetAttribute("value") : value);
    });

    /// <summary>
    /// Reads once, then again every 100 ms until done holds or Wait has passed. It returns the last
    /// value either way, so the caller's own assertion reports a timeout as an ordinary failure.
    /// </summary>
    private static async Task<T> EventuallyAsync<T>(Func<Task<T>> read, Func<T, bool> done)
    {
        var until = DateTime.Now + Wait;
        var value = await read();
        while (!done(value) && DateTime.Now < until)
        {
            await Task.Delay(100);
            value = await read();
        }
        return value;
    }

    [Fact]
    public async Task Each_grid_shows_the_seed_rows()
    {
        var cut = await OpenTabAsync("Termékek", "Potato");

        await ShowTabAsync(cut, "Beszállítók", "Orchard Export SRL");
        await ShowTabAsync(cut, "Szállítmányok", "XYZ-987");
        await ShowTabAsync(cut, "Szállítólevelek", "OE-2025-0042");
        // A single document row holds both the partner name and the licence plate of its shipping.
        Assert.Contains(Rows(cut), x => x.Contains("Orchard Export SRL") && x.Contains("XYZ-987"));
        await ShowTabAsync(cut, "Szállítólevél tételek", "Ardei");
        // An item row carries both its document's PDF file name and its product's name.
        Assert.Contains(Rows(cut), x => x.Contains("OE-2025-0042.pdf") && x.Contains("Pepper"));
        // The weighings carry their product, so the grid shows its product columns.
        await ShowTabAsync(cut, "Mérések", "Pepper");
        // Rows counts the rows of every table on the page, and exactly two are expected on the
        // weighings tab.
        Assert.Equal(2, Rows(cut).Count);
    }

    [Fact]
    public async Task Adding_and_editing_a_partner_stores_it_and_a_reload_shows_it_once()
    {
        var cut = await OpenTabAsync("Beszállítók", "Green Farm Kft");

        await ClickAsync(cut, "New");
        await SetAsync(cut, "Name", "Test Partner Kft");
        await SetAsync(cut, "TaxId", "12345678-1-11");
        // Looking only at td > button picks the form's Save inside the row, not a toolbar button
        // with the same caption.
        await ClickAsync(cut, "Save", "td > button");
        // Single, applied after polling, confirms the partner was stored exactly once.
        var partner = (await EventuallyAsync(Client.GetPartners, x => x.Any(p => p.Name == "Test Partner Kft"))).Single(x => x.Name == "Test Partner Kft");
        Assert.Equal("12345678-1-11", partner.TaxId);

        cut.WaitForAssertion(() => Assert.Contains(Rows(cut), x => x.Contains("Test Partner Kft")), Wait);
        // Clicking the row focuses it, and the toolbar's Edit then acts on that row.
        await cut.InvokeAsync(() => cut.FindAll("tbody tr").First(x => x.TextContent.Contains("Test Partner Kft")).Click());
        await ClickAsync(cut, "Edit");
        await SetAsync(cut, "City", "Pecs");
        await ClickAsync(cut, "Save", "td > button");
        await EventuallyAsync(() => Client.GetPartnerById(partner.Id), x => x.City == "Pecs");
        Assert.Equal("Pecs", (await Client.GetPartnerById(partner.Id)).City);

        // The server's partner count is read before the reload. The grid must end with exactly
        // that many rows, and the single match shows both the added name and the edited city
        // survived it.
        var count = (await Client.GetPartners()).Count;
        await ClickAsync(cut, "Reload data");
        cut.WaitForAssertion(() => Assert.Equal(count, Rows(cut).Count), Wait);
        Assert.Single(Rows(cut), x => x.Contains("Test Partner Kft") && x.Contains("Pecs"));
    }

    [Fact]
    public async Task A_new_shipping_with_a_document_and_an_item_is_stored_reloads_once_and_appears_on_MeasuringIn_for_its_day()
    {
        var cut = await OpenTabAsync("Szállítmányok", "ABC-123");

        await ClickAsync(cut, "New");
        await SetAsync(cut, "Rendszám", "NEW-777");
        await ClickAsync(cut, "Save", "td > button");
        // Only the licence plate is entered, yet the stored ShippingDate must equal today's date,
        // so the form fills it in by default.
        var shipping = (await EventuallyAsync(Client.GetShippings, x => x.Any(s => s.LicencePlate == "NEW-777"))).Single(x => x.LicencePlate == "NEW-777");
        Assert.Equal(DateTime.Today, shipping.ShippingDate.Date);

        await ShowTabAsync(cut, "Szállítólevelek", "OE-2025-0042");
        await ClickAsync(cut, "New");
        // Partner and Shipping are combos, so SetAsync picks them by option text. The stored
        // document must reference the new shipping's id and partner id 2.
        await SetAsync(cut, "Partner", "Sunny Fields Bt");
        await SetAsync(cut, "Shipping", "NEW-777");
        await SetAsync(cut, "DocumentIdNumber", "DOC-777");
        await SetAsync(cut, "PdfFileName", "DOC-777.pdf");
        await ClickAsync(cut, "Save", "td > button");
        var document = (await EventuallyAsync(Client.GetShippingDocuments, x => x.Any(d => d.DocumentIdNumber == "DOC-777"))).Single(x => x.DocumentIdNumber == "DOC-777");
        Assert.Equal((shipping.Id, 2), (document.ShippingId!.Value, document.PartnerId));

        await ShowTabAsync(cut, "Szállítólevél tételek", "Ardei");
        await ClickAsync(cut, "New");
        // The ShippingDocument combo lists documents by their PDF file name, so the new document
        // is picked as DOC-777.pdf.
        await SetAsync(cut, "ShippingDocument", "DOC-777.pdf");
        await SetAsync(cut, "Product", "Pepper");
        await SetAsync(cut, "Mennyiség(OnDoc)", "12");
        await ClickAsync(cut, "Save", "td > button");
        var item = (await EventuallyAsync(() => Client.GetShippingItemsByDocumentId(document.Id), x => x.Count > 0)).Single();
        // The stored item must point to product 3, keep 12 as QuantityOnDocument and be
        // measurable.
        Assert.Equal((3, 12, true), (item.ProductId!.Value, item.QuantityOnDocument, item.IsMeasurable));

        // Items reach the grid nested in one another (item, document, its items): each stays one row.
        var count = (await Client.GetShippingItems()).Count;
        // After the reload the grid row count must equal the server's item count.
        await ClickAsync(cut, "Reload data");
        cut.WaitForAssertion(() => Assert.Equal(count, Rows(cut).Count), Wait);
        Assert.Single(Rows(cut), x => x.Contains("DOC-777.pdf"));

        // MeasuringIn must show the new shipping's card with Pepper at 0/12, which depends on the
        // shipping date having defaulted to today.
        var page = RenderPage<MeasuringIn>("/MeasuringIn");
        page.WaitForAssertion(() => Assert.Contains(page.FindAll(".mg-card"), x => x.TextContent.Contains("NEW-777") && x.TextContent.Contains("Pepper — 0/12 rekesz")), Wait);
    }

    [Fact]
    public async Task Deleting_an_unmeasured_item_removes_it_on_the_server_and_a_measured_one_offers_no_delete()
    {
        var cut = await OpenTabAsync("Szállítólevél tételek", "Uborka");
        Task FocusAsync(string text) => cut.InvokeAsync(() => cut.FindAll("tbody tr").First(x => x.TextContent.Contains(text)).Click());
        // Reads the disabled attribute of the first Delete button, which changes with the focused
        // row.
        bool DeleteEnabled() => !cut.FindAll("button").First(x => x.TextContent.Trim() == "Delete").HasAttribute("disabled");

        await FocusAsync("Burgonya");
        // The Burgonya row keeps Delete disabled, while focusing Uborka below enables it.
        cut.WaitForAssertion(() => Assert.False(DeleteEnabled()), Wait);

        await FocusAsync("Uborka");
        cut.WaitForAssertion(() => Assert.True(DeleteEnabled()), Wait);
        // The item's id is read from the server before deletion, so its absence can be checked
        // there afterwards.
        var id = (await Client.GetShippingItems()).Single(x => x.NameOnDocument == "Uborka").Id;
        await ClickAsync(cut, "Delete");
        // Delete asks for confirmation, and Yes carries out the deletion.
        await ClickAsync(cut, "Yes");

        // Polls until no item with that id remains. The grid is then checked without waiting,
        // because ClickAsync awaited the handler.
        Assert.DoesNotContain(await EventuallyAsync(Client.GetShippingItems, x => x.All(i => i.Id != id)), x => x.Id == id);
        Assert.DoesNotContain(Rows(cut), x => x.Contains("Uborka"));
    }
}
