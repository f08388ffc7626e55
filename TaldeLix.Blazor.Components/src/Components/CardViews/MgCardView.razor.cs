using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Linq;

namespace TaldeLix.Blazor.Components.Components.CardViews;

/// <summary>
/// Kártya-alapú megjelenítő komponens, MgGrid-szerű paraméterezéssel.
/// Generikus: TItem típusú adatelemeket jelenít meg kártyákként.
/// </summary>
public partial class MgCardView<TItem> : ComponentBase
{
    /// <summary>
    /// Zero-based page index. It is reset to the first page when new parameters leave it past the
    /// last page.
    /// </summary>
    private int _activePageIndex;
    /// <summary>
    /// Key of the item last scrolled to, so scrolling happens once per new ScrollToItem rather than
    /// after every render.
    /// </summary>
    private object? _lastScrolledKey;

    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;

    /// <summary>
    /// Adatforrás - IReadOnlyList típusú adatgyűjtemény.
    /// </summary>
    [Parameter, EditorRequired]
    public IReadOnlyList<TItem> Data { get; set; } = Array.Empty<TItem>();

    /// <summary>
    /// Kártya renderelő template - minden egyes TItem-re meghívódik.
    /// </summary>
    [Parameter, EditorRequired]
    public RenderFragment<TItem> CardTemplate { get; set; } = default!;

    /// <summary>
    /// Oszlopok száma kis képernyőn (xs-sm)
    /// </summary>
    [Parameter]
    public int ColumnCountXs { get; set; } = 1;

    /// <summary>
    /// Oszlopok száma közepes képernyőn (sm-lg)
    /// </summary>
    [Parameter]
    public int ColumnCountSm { get; set; } = 2;

    /// <summary>
    /// Oszlopok száma nagy képernyőn (lg+)
    /// </summary>
    [Parameter]
    public int ColumnCountLg { get; set; } = 3;

    /// <summary>
    /// Egyes oldal mérete (kártyák száma oldalanként)
    /// </summary>
    [Parameter]
    public int PageSize { get; set; } = 12;

    /// <summary>
    /// Kattintás eseménykezelő - kártyára kattintáskor meghívódik
    /// </summary>
    [Parameter]
    public EventCallback<TItem> OnCardClick { get; set; }

    /// <summary>
    /// Pager megjelenítése/megjelenítés nélkül
    /// </summary>
    [Parameter]
    public bool ShowPager { get; set; }

    /// <summary>
    /// Konténer osztálya
    /// </summary>
    [Parameter]
    public string? CssClass { get; set; }

    /// <summary>
    /// Kártya osztálya
    /// </summary>
    [Parameter]
    public string? CardCssClass { get; set; }

    /// <summary>
    /// Konténer magasság (pl. "600px", "100%")
    /// </summary>
    [Parameter]
    public string? Height { get; set; }

    /// <summary>
    /// Szűrőpanel megjelenítése/megjelenítés nélkül
    /// </summary>
    [Parameter]
    public bool ShowFilterPanel { get; set; }

    /// <summary>
    /// Szűrőpanel tartalom template
    /// </summary>
    [Parameter]
    public RenderFragment? FilterPanel { get; set; }

    /// <summary>
    /// Az a kártya, aminek a pozíciójához automatikusan szkrollozunk (külső vezérléshez)
    /// </summary>
    [Parameter]
    public TItem? ScrollToItem { get; set; }

    /// <summary>
    /// Item kulcs (vagy bármely azonosító érték) kinyerése - kell ScrollToItem-hoz
    /// </summary>
    [Parameter]
    public Func<TItem, object>? ItemKeySelector { get; set; }

    /// <summary>
    /// Null height leaves the container's height to CSS.
    /// </summary>
    private string? ContainerStyle
    {
        get
        {
            if (Height == null)
                return null;

            return $"height: {Height};";
        }
    }

    /// <summary>
    /// Without the pager, every item renders. With it, page p shows items p*PageSize to
    /// p*PageSize+PageSize-1; for example, page 2 with size 12 shows items 24 to 35.
    /// </summary>
    private IReadOnlyList<TItem> PagedItems
    {
        get
        {
            if (!ShowPager)
                return Data;

            return Data
                .Skip(_activePageIndex * PageSize)
                .Take(PageSize)
                .ToList();
        }
    }

    protected override void OnParametersSet()
    {
        if (_activePageIndex > 0 && _activePageIndex * PageSize >= (Data?.Count ?? 0))
            _activePageIndex = 0;
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "mg-card-view-container");
        __builder.AddAttribute(2, "style", ContainerStyle);

        // Szűrőpanel
        if (ShowFilterPanel && FilterPanel != null)
        {
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "mg-card-filter-panel");
            __builder.AddContent(5, FilterPanel);
            __builder.CloseElement();
        }

        var data = Data;
        // An empty or null list renders only the container and the filter panel, with no grid and
        // no pager.
        if (data != null && data.Count > 0)
        {
            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "class", "mg-card-scroll-area");

            __builder.OpenElement(8, "div");
            // A null CssClass leaves a trailing space, which is harmless in a class list.
            __builder.AddAttribute(9, "class", "mg-card-grid " + CssClass);
            // Column counts go to CSS custom properties, so the responsive layout itself is done
            // in the stylesheet.
            __builder.AddAttribute(10, "style", $"--cols-xs: {ColumnCountXs}; --cols-sm: {ColumnCountSm}; --cols-lg: {ColumnCountLg};");

            foreach (var item in PagedItems)
            {
                __builder.OpenElement(11, "div");
                __builder.AddAttribute(12, "id", GetCardElementId(item));
                __builder.AddAttribute(13, "class", "mg-card " + CardCssClass);
                // Every card gets a click handler, but OnCardClickInternal does nothing unless
                // OnCardClick is bound; the pointer cursor follows the same check.
                __builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCardClickInternal(item)));
                __builder.AddAttribute(15, "style", OnCardClick.HasDelegate ? "cursor: pointer;" : "");
                __builder.AddContent(16, CardTemplate(item));
                __builder.CloseElement();
            }

            __builder.CloseElement(); // mg-card-grid
            __builder.CloseElement(); // mg-card-scroll-area

            // Lapozó
            if (ShowPager && Data.Count > PageSize)
            {
                // Rounds up so a partial last page counts; for example, 25 items with size 12
                // gives 3 pages.
                var pageCount = (int)Math.Ceiling((double)Data.Count / PageSize);

                __builder.OpenComponent<DxPager>(17);
                __builder.AddComponentParameter(18, "PageCount", pageCount);
                __builder.AddComponentParameter(19, "ActivePageIndex", _activePageIndex);
                __builder.AddComponentParameter(20, "ActivePageIndexChanged", EventCallback.Factory.Create<int>(this, OnActivePageIndexChanged));
                __builder.AddComponentParameter(21, "CssClass", "mt-2");
                __builder.CloseComponent();
            }
        }

        __builder.CloseElement(); // mg-card-view-container
    }

    private async Task OnCardClickInternal(TItem item)
    {
        if (OnCardClick.HasDelegate)
        {
            await OnCardClick.InvokeAsync(item);
        }
    }

    private void OnActivePageIndexChanged(int newPageIndex)
    {
        _activePageIndex = newPageIndex;
    }

    /// <summary>
    /// The id must match the one built in OnAfterRenderAsync for scrolling to find the card. Keys
    /// whose text repeats give duplicate ids.
    /// </summary>
    private string? GetCardElementId(TItem item)
    {
        // Ha nincs ID selector, nem adunk id-t
        if (ItemKeySelector == null)
            return null;
        
        // Generálunk egy unique ID-t: mg-card-{value}
        var key = ItemKeySelector(item);
        return $"mg-card-{key}";
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Auto-szkrolozás az ScrollToItem-hez
        if (ScrollToItem != null && ItemKeySelector != null)
        {
            // Scrolling only works if the target card is rendered; on another page or with no
            // selector, no element with that id exists.
            var itemKey = ItemKeySelector(ScrollToItem);
            
            // Csak akkor szkrollozunk, ha az item megváltozott (nem minden render-nél!)
            if (!Equals(itemKey, _lastScrolledKey))
            {
                // The key is recorded before the JS call, so a failed scroll is not retried for
                // the same item.
                _lastScrolledKey = itemKey;
                var targetId = $"mg-card-{itemKey}";
                
                try
                {
                    // Needs a JS function MgCardView.scrollToElement loaded on the page; only
                    // JSException is caught.
                    await JSRuntime.InvokeVoidAsync("MgCardView.scrollToElement", targetId);
                }
                catch (JSException)
                {
                    // Silently ignore ha JS nem elérhető
                }
            }
        }
    }
}
