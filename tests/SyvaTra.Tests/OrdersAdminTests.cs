/*
 * Drives the OrdersAdmin page through a rendered MainLayout after a real login. It checks the seed
 * rows of each tab, the detail rows opened under a product or an order, and whether tare
 * attributes saved from a product's detail are read back after a reload. OpenAsync must run first
 * in every test that uses the page, because it waits until the outermost grid holds data. The
 * helpers then find cells by column index, either in that grid or in the second table, which is
 * the grid inside an opened detail row.
 */
using AngleSharp.Dom;
using SyvaTra.Shared.Layout;
using SyvaTra.Shared.Pages;

namespace SyvaTra.Tests;

/// <summary>
/// IClassFixture makes xUnit share one ServerFixture across all tests of this class, so rows
/// written by one test stay visible to the later ones. The two attribute tests change different
/// products, 4 and 3.
/// </summary>
public class OrdersAdminTests(ServerFixture server) : AppContext(server), IClassFixture<ServerFixture>
{
    private async Task<IRenderedComponent<MainLayout>> OpenAsync(string email = "admin@example.com", string password = "admin123")
    {
        var login = await LogInAsync(email, password);
        login.WaitForAssertion(() => Assert.EndsWith("/", Navigation.Uri), Wait); // logged in, roles loaded
        var cut = RenderPage<OrdersAdmin>("/OrdersAdmin");
        // Column 2 holds the product names, so seeing Tomato there means the first grid has loaded
        // its data and callers can read it without waiting again.
        cut.WaitForAssertion(() => Assert.Contains("Tomato", Column(cut, 2)), Wait);
        return cut;
    }

    /// <summary>The texts of one column of the page's first (outermost) grid.</summary>
    private static List<string> Column(IRenderedComponent<MainLayout> cut, int index)
        => cut.Find("table").QuerySelector("tbody")!.Children.Where(x => x.Children.Length > index).Select(x => x.Children[index].TextContent).ToList();

    /// <summary>Clicks and waits for the handler to finish (a save has been sent when it returns).</summary>
    private static Task ClickAsync(IRenderedComponent<MainLayout> cut, Func<IElement> find) => cut.InvokeAsync(() => find().ClickAsync(new()));

    /// <summary>
    /// Last takes the final matching button in document order. A tab list inside an opened detail
    /// row, rendered after the page's own tabs, therefore wins over a page tab with the same
    /// caption.
    /// </summary>
    private static Task TabAsync(IRenderedComponent<MainLayout> cut, string text)
        => ClickAsync(cut, () => cut.FindAll("[role=tablist] button").Last(x => x.TextContent == text));

    /// <summary>Opens the detail row of the product with the given id.</summary>
    private static Task ExpandAsync(IRenderedComponent<MainLayout> cut, string id)
        => ClickAsync(cut, () => cut.Find("table").QuerySelector("tbody")!.Children.First(x => x.Children.Length > 1 && x.Children[1].TextContent == id).QuerySelector("button")!);

    [Fact]
    public async Task Each_tab_shows_its_grid_with_the_seed_rows()
    {
        var cut = await OpenAsync();
        // The product order is Tomato, Cucumber, Pepper, Apple juice 1L, Potato. The attribute
        // tests rely on it, reading Apple juice at row index 3 and Pepper at index 2.
        Assert.Equal(["Tomato", "Cucumber", "Pepper", "Apple juice 1L", "Potato"], Column(cut, 2));

        await TabAsync(cut, "Rendelések");
        // Orders are listed highest id first, while the item grid below lists its ids in ascending
        // order.
        cut.WaitForAssertion(() => Assert.Equal(["1005", "1004", "1003", "1002", "1001"], Column(cut, 1)), Wait);
        await TabAsync(cut, "Rendelés tételek");
        cut.WaitForAssertion(() => Assert.Equal(["2001", "2002", "2003", "2004", "2005", "2006", "2007"], Column(cut, 1)), Wait);
        // Column 4 of the item grid shows each item's product name, so a product appears once for
        // every item that holds it, as Tomato and Apple juice 1L do here.
        Assert.Equal(["Tomato", "Apple juice 1L", "Cucumber", "Pepper", "Tomato", "Potato", "Apple juice 1L"], Column(cut, 4));
        await TabAsync(cut, "Mérések");
        cut.WaitForAssertion(() => Assert.Equal(["2003", "2004", "2005"], Column(cut, 1)), Wait);
    }

    [Fact]
    public async Task An_orders_detail_shows_its_items_and_pallets()
    {
        var cut = await OpenAsync();
        await TabAsync(cut, "Rendelések");
        cut.WaitForAssertion(() => Assert.Contains("1002", Column(cut, 1)), Wait);

        await ExpandAsync(cut, "1002");
        // FindAll("table")[1] is the first table after the outer grid, the grid inside the opened
        // detail row. Its first column lists the items of order 1002, here only 2003.
        cut.WaitForAssertion(() => Assert.Equal(["2003"], cut.FindAll("table")[1].QuerySelectorAll("tbody > tr > td:nth-child(1)").Select(x => x.TextContent)), Wait);
        await TabAsync(cut, "Mérések");
        // After switching the detail to its Mérések tab, the seventh td of the nested grid's body,
        // counted across rows, must read 51.6.
        cut.WaitForAssertion(() => Assert.Equal("51.6", cut.FindAll("table")[1].QuerySelectorAll("tbody > tr > td")[6].TextContent), Wait);
    }

    [Fact]
    public async Task A_products_detail_shows_the_orders_that_hold_it()
    {
        var cut = await OpenAsync();

        // ExpandAsync finds product 1 by its Id cell in column 1. The detail tab then lists the
        // orders holding it, 1004 and 1001.
        await ExpandAsync(cut, "1");
        await TabAsync(cut, "Rendelések melyben megtalálható");

        cut.WaitForAssertion(() => Assert.Equal(["1004", "1001"], cut.FindAll("table")[1].QuerySelectorAll("tbody > tr > td:nth-child(1)").Select(x => x.TextContent)), Wait);
    }

    [Fact]
    public async Task An_attribute_added_to_a_product_is_stored_and_the_product_reads_it_after_a_reload()
    {
        // Both edit tests log in with the developer account; OpenAsync accepts any credentials and
        // waits the same way.
        var cut = await OpenAsync("developer@devteam.example", "developer123");
        Assert.Equal("0", Column(cut, 9)[3]); // Apple juice has no tare

        await ExpandAsync(cut, "4");
        await TabAsync(cut, "Speciális jellemzők");
        cut.WaitForAssertion(() => Assert.Contains("IncomingQuantity", cut.FindAll("table")[1].TextContent), Wait);
        // New opens an empty form inside the nested table. The form lambda queries the labels
        // again on each use, because every change re-renders the markup.
        await ClickAsync(cut, () => cut.FindAll("table")[1].QuerySelectorAll("button").First(x => x.TextContent == "New"));
        var form = () => cut.FindAll("table")[1].QuerySelectorAll("label");
        // Fields are matched by the prefix of their label text, Key and Value. Change raises the
        // input's change event inside the renderer's dispatcher.
        await cut.InvokeAsync(() => form().First(x => x.TextContent.StartsWith("Key")).QuerySelector("input")!.Change("Tare"));
        await cut.InvokeAsync(() => form().First(x => x.TextContent.StartsWith("Value")).QuerySelector("input")!.Change("0.2"));
        await ClickAsync(cut, () => cut.FindAll("table")[1].QuerySelectorAll("button").First(x => x.TextContent == "Save"));

        // Reload data fetches the product grid again. Column 9, the tare cell of Apple juice at
        // row index 3, must then read 0.2, the value of the new Tare attribute.
        await ClickAsync(cut, () => cut.FindAll("button").First(x => x.TextContent == "Reload data"));
        cut.WaitForAssertion(() => Assert.Equal("0.2", Column(cut, 9)[3]), Wait);
        await ExpandAsync(cut, "4");
        await TabAsync(cut, "Speciális jellemzők");
        // The detail has to be expanded again after the reload. Column 3 of the attribute grid
        // holds the keys, which must still include Tare.
        cut.WaitForAssertion(() => Assert.Contains("Tare", cut.FindAll("table")[1].QuerySelectorAll("tbody td:nth-child(3)").Select(x => x.TextContent)), Wait);
    }

    [Fact]
    public async Task A_products_changed_tare_attribute_is_stored_and_the_product_reads_it_after_a_reload()
    {
        var cut = await OpenAsync("developer@devteam.example", "developer123");
        await ExpandAsync(cut, "3");
        await TabAsync(cut, "Speciális jellemzők");
        var attributes = () => cut.FindAll("table")[1];
        // Product 3 already carries a Tare attribute in the seed, so this test edits it rather
        // than adding one.
        cut.WaitForAssertion(() => Assert.Contains("Tare", attributes().TextContent), Wait);

        // Edit is taken from the row whose third cell is the key Tare, so no other attribute's row
        // is edited.
        await ClickAsync(cut, () => attributes().QuerySelectorAll("tbody > tr").First(x => x.Children.Length > 2 && x.Children[2].TextContent == "Tare").QuerySelectorAll("button").First(x => x.TextContent == "Edit"));
        await cut.InvokeAsync(() => attributes().QuerySelectorAll("label").First(x => x.TextContent.StartsWith("Value")).QuerySelector("input")!.Change("0.6"));
        await ClickAsync(cut, () => attributes().QuerySelectorAll("button").First(x => x.TextContent == "Save"));

        await ClickAsync(cut, () => cut.FindAll("button").First(x => x.TextContent == "Reload data"));
        // Row index 2 of the product grid is Pepper, product 3, whose tare cell must show the
        // edited 0.6.
        cut.WaitForAssertion(() => Assert.Equal("0.6", Column(cut, 9)[2]), Wait);
    }

    [Fact]
    public async Task A_user_who_is_not_a_revisor_is_sent_to_the_login_page()
    {
        var login = await LogInAsync("measurer@example.com", "measurer123");
        login.WaitForAssertion(() => Assert.EndsWith("/", Navigation.Uri), Wait); // logged in, roles loaded

        // For a user who is not a revisor, rendering navigates away during the first render, so
        // the URI is checked at once without waiting.
        RenderPage<OrdersAdmin>("/OrdersAdmin");

        Assert.EndsWith("/Login", Navigation.Uri);
    }
}
