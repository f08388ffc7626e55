/*
 * Renders TaldeLix grid and card components with bUnit against a hub from HubFixture. GridFruit
 * loads its rows through the hub client and posts new and edited rows back, which the static
 * FruitHandler records in Posted. Grid builds the same grid with or without a Picked date column,
 * and the info-panel test wraps it in MgGridWithInfoPanel. Grid tests first wait in WaitForLoad,
 * then perform each find-and-click through Act on the renderer's dispatcher. CardViewTests uses no
 * hub and checks paging and card clicks of MgCardView.
 */
using Bunit;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using TaldeLix.Blazor.Components.Components.CardViews;
using TaldeLix.Blazor.Components.Components.Grids;

namespace TaldeLix.Blazor.Components.Tests;

/// <summary>
/// The hub is shared by this class's tests and Posted is static, so earlier posts may remain; the
/// assertions only look for a matching entry.
/// </summary>
public class GridTests : BunitContext, IClassFixture<HubFixture>
{
    /// <summary>
    /// The upper bound for every WaitForAssertion in this class.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
    private readonly HubFixture _hub;
    private readonly RenderFragment _grid;

    public GridTests(HubFixture hub)
    {
        // In Loose mode, JavaScript calls the components make without a configured handler return
        // defaults instead of failing the render.
        JSInterop.Mode = JSRuntimeMode.Loose;
        _hub = hub;
        // Built once per test instance as the grid without the Picked column.
        _grid = Grid();
    }

    /// <summary>The fruit grid; withPicked adds the Picked date column with the format "g".</summary>
    private RenderFragment Grid(bool withPicked = false) => b =>
    {
        b.OpenComponent<GridFruit>(0);
        b.AddComponentParameter(1, "SignalRClient", _hub.Client);
        b.AddComponentParameter(2, "Logger", new TestLogger());
        b.AddComponentParameter(3, "AutoSaveLayoutName", "GridFruit");
        b.AddAttribute(4, "Columns", (RenderFragment)(c =>
        {
            c.OpenComponent<DxGridDataColumn>(0);
            c.AddComponentParameter(1, "FieldName", "Id");
            c.AddComponentParameter(2, "ReadOnly", true);
            c.CloseComponent();
            c.OpenComponent<MgGridDataColumn>(3);
            c.AddComponentParameter(4, "FieldName", "Name");
            c.CloseComponent();
            // Without withPicked, the column fragment stops after Id and Name.
            if (!withPicked) return;
            c.OpenComponent<DxGridDataColumn>(5);
            c.AddComponentParameter(6, "FieldName", "Picked");
            c.AddComponentParameter(7, "DisplayFormat", "g");
            c.CloseComponent();
        }));
        b.AddAttribute(5, "ToolbarTemplate", (RenderFragment<GridToolbarTemplateContext>)(context => t =>
        {
            t.OpenComponent<MgGridToolbarTemplate>(0);
            // The toolbar receives the grid from its context, cast to IMgGridBase.
            t.AddComponentParameter(1, "Grid", (IMgGridBase)context.Grid);
            t.CloseComponent();
        }));
        b.CloseComponent();
    };

    /// <summary>
    /// Rows containing a colspan cell, such as the inline edit form, are left out. Each remaining
    /// row becomes its trimmed cell texts joined by spaces, for example "1 apple".
    /// </summary>
    private static string[] Rows(IRenderedComponent<IComponent> cut) => cut.FindAll("tbody tr:not(:has(td[colspan]))")
        .Select(row => string.Join(" ", row.QuerySelectorAll("td").Select(td => td.TextContent.Trim()))).ToArray();

    /// <summary>Loaded: the hub's rows are shown and the toolbar, no longer syncing, offers New.</summary>
    private static void WaitForLoad(IRenderedComponent<IComponent> cut) => cut.WaitForAssertion(() =>
    {
        Assert.Equal(2, Rows(cut).Length);
        Assert.False(cut.FindAll("[role=toolbar] button").First(button => button.TextContent == "New").HasAttribute("disabled"));
    }, Wait);

    /// <summary>Finds and acts in one dispatcher turn, so a render from the hub's answer cannot come between.</summary>
    private static Task Act(IRenderedComponent<IComponent> cut, Action action) => cut.InvokeAsync(action);

    /// <summary>
    /// Returns an Action for Act, so the lookup happens inside the same dispatcher turn. The
    /// element is matched by Contains on its trimmed text.
    /// </summary>
    private static Action Click(IRenderedComponent<IComponent> cut, string selector, string text)
        => () => cut.FindAll(selector).First(element => element.TextContent.Trim().Contains(text)).Click();

    [Fact]
    public void Grid_shows_the_rows_the_hub_returns_for_GetAll()
    {
        var cut = (IRenderedComponent<IComponent>)Render(_grid);

        cut.WaitForAssertion(() => Assert.Equal(["1 apple", "2 pear"], Rows(cut)), Wait);
    }

    [Fact]
    public async Task Edit_form_posts_a_new_row_to_Add_and_an_edited_row_to_Update()
    {
        var cut = (IRenderedComponent<IComponent>)Render(_grid);
        WaitForLoad(cut);

        await Act(cut, Click(cut, "[role=toolbar] button", "New"));
        // Find takes the first input inside the form's spanning cell.
        await Act(cut, () => cut.Find("td[colspan] input").Change("plum"));
        await Act(cut, Click(cut, "td[colspan] button", "Save"));

        cut.WaitForAssertion(() => Assert.Equal("500 plum", Rows(cut)[0]), Wait); // the new row goes on top
        // The Add post carries a negative id, while the grid shows 500 for the same row.
        Assert.Contains(FruitHandler.Posted, p => p is { Tag: FruitTags.Add, Id: < 0, Name: "plum" });

        // Clicking the apple row focuses it, so Edit applies to row 1.
        await Act(cut, Click(cut, "tbody tr", "apple"));
        await Act(cut, Click(cut, "[role=toolbar] button", "Edit"));
        await Act(cut, () => cut.Find("td[colspan] input").Change("green apple"));
        await Act(cut, Click(cut, "td[colspan] button", "Save"));

        // The Update post must carry id 1 with the new name.
        cut.WaitForAssertion(() => Assert.Contains((FruitTags.Update, 1, "green apple"), FruitHandler.Posted), Wait);
        Assert.Contains("1 green apple", Rows(cut));
    }

    [Fact]
    public async Task Info_panel_shows_the_focused_rows_values_in_the_columns_format()
    {
        // MgGridWithInfoPanel receives the grid fragment with the Picked column as its
        // GridContent.
        var cut = (IRenderedComponent<IComponent>)Render<MgGridWithInfoPanel>(p => p.Add(x => x.GridContent, Grid(withPicked: true)));
        WaitForLoad(cut);

        await Act(cut, Click(cut, "tbody tr", "pear"));

        // Picked is expected in the "g" format the column declares, formatted from
        // FruitHandler.Picked with the current culture.
        cut.WaitForAssertion(() => Assert.Equal(["Id 2", "Name pear", "Picked " + FruitHandler.Picked.ToString("g")], cut.FindAll(".mg-info-panel-item")
            .Select(item => item.QuerySelector("label")!.TextContent + " " + item.QuerySelector(".mg-info-panel-value")!.TextContent)), Wait);
    }
}

public class CardViewTests : BunitContext
{
    [Fact]
    public void Card_view_shows_a_page_of_cards_and_raises_OnCardClick_with_the_item()
    {
        // Five fruits with a page size of 2 give three pages: f1 f2, f3 f4, and f5.
        var fruits = Enumerable.Range(1, 5).Select(i => new Fruit { Id = i, Name = "f" + i }).ToList();
        Fruit? clicked = null;
        var cut = Render<MgCardView<Fruit>>(p => p.Add(x => x.Data, fruits).Add(x => x.PageSize, 2).Add(x => x.ShowPager, true)
            .Add(x => x.CardTemplate, fruit => fruit.Name!).Add(x => x.OnCardClick, fruit => clicked = fruit));

        Assert.Equal(["f1", "f2"], cut.FindAll(".mg-card").Select(card => card.TextContent));

        // Pager button "3" opens the last page, where only f5 remains.
        cut.FindAll("button").First(button => button.TextContent == "3").Click();
        Assert.Equal(["f5"], cut.FindAll(".mg-card").Select(card => card.TextContent));

        cut.Find(".mg-card").Click();
        // OnCardClick must receive the very Fruit instance from the list, fruits[4].
        Assert.Same(fruits[4], clicked);
    }
}
