/*
 * Shows an admin page at /OrdersAdmin for users with the revisor role: products, orders, order
 * items and pallet measurements, each in its own grid on a tab strip. Initialization checks the
 * role first and sends other users to the login page. Otherwise it builds a logger from the
 * injected log writers and loads the product list through the database client. The render tree is
 * written by hand: a blocking loading panel wraps the tabs, and its visibility lives in
 * LoadingPanelVisibility.Visible, which ReloadDataFromDb sets and the panel writes back.
 */
using TaldeLix.Core.Helpers;
using TaldeLix.Core.Loggers;
using DevExpress.Blazor;
using DraleLix.Common.Dtos;
using DraleLix.Common.Models;
using SyvaTra.Shared.Components;
using SyvaTra.Shared.Databases;
using SyvaTra.Shared.Services.Loggers;
using SyvaTra.Shared.Services.SignalRs;
using Mango.Nop.Core.Loggers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SyvaTra.Shared.Pages;

[Route("/OrdersAdmin")]
public class OrdersAdmin : ComponentBase
{
    [Inject] public required DatabaseClient Database { get; set; }
    [Inject] public required IEnumerable<IAcLogWriterClientBase> LogWriters { get; set; }
    [Inject] public required DraleLixSignalRClient DraleLixSignalRClient { get; set; }
    [Inject] public required NavigationManager NavManager { get; set; }
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] public required LoggedInModel LoggedInModel { get; set; }

    public required IGrid gridOrder;

    /// <summary>
    /// Assigned only after the role check passes, so on the redirect path it is never set and
    /// nothing on that path may log.
    /// </summary>
    private ILogger _logger = null!;

    public int ActiveTabIndex;

    /// <summary>
    /// ReloadDataFromDb replaces this collection rather than refilling it, so the products grid
    /// receives a new instance on the next render.
    /// </summary>
    private AcObservableCollection<ProductDto> ProductDtos { get; set; } = new();
    private List<OrderDto> OrderDtos { get; set; } = new();
    private List<OrderItemDto> OrderItemDtos { get; set; } = new();

    public bool AutoCollapseDetailRow { get; set; }

    protected override async Task OnInitializedAsync()
    {
        // With forceLoad false, NavigateTo moves within the running app without a full page
        // reload. The call returns, so the method leaves explicitly right after it.
        if (!LoggedInModel.IsRevisor)
        {
            NavManager.NavigateTo("/Login", forceLoad: false);
            return;
        }
        
        // The injected writers are copied into an array and handed to the logger client once, for
        // the life of this page instance.
        _logger = new LoggerClient<OrdersAdmin>(LogWriters.ToArray());
        
        _logger.Info(nameof(OnInitializedAsync));

        // Awaited before the base call, so the rest of initialization waits for the product load
        // to finish.
        await ReloadDataFromDb();

        await base.OnInitializedAsync();
    }

    /// <summary>
    /// Products are fetched only when the collection is empty or a reload is forced; otherwise the
    /// loaded list is kept. A forced reload passes onlyIfEmpty as false.
    /// </summary>
    private async Task ReloadDataFromDb(bool forceReload = false)
    {
        // Set before the await so that a render during the load shows the blocking panel. If
        // LoadDataAsync throws, the reset below is skipped and the panel stays visible.
        LoadingPanelVisibility.Visible = true;

        // Example: first visit, empty list, no force: the condition is true and the load runs with
        // onlyIfEmpty true. A later call with a filled list and no force skips the database
        // entirely.
        if (ProductDtos == null || !ProductDtos.Any() || forceReload)
        {
            var productDtoResult = await Database.ProductDtoTable.LoadDataAsync(onlyIfEmpty: !forceReload);
            ProductDtos = new AcObservableCollection<ProductDto>(productDtoResult);
        }

        LoadingPanelVisibility.Visible = false;
    }

    /// <summary>
    /// DxTabs calls this through ActiveTabIndexChanged with the newly selected index. The value is
    /// only stored; it is not passed back to DxTabs, so the strip keeps its own selection.
    /// </summary>
    protected async Task OnActiveTabChanged(int activeTabIndex)
    {
        ActiveTabIndex = activeTabIndex;
        switch (ActiveTabIndex)
        {
            case 0: break;
            case 1: break;
            case 2: break;
        }
    }

    /// <summary>
    /// Sequence numbers are fixed literals, unique and rising through the nested fragments.
    /// Blazor's diff pairs frames across renders by them, so a new frame needs its own number,
    /// never one computed at run time.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "h3");
        builder.AddContent(1, "Rendelések - Adminisztrátor");
        builder.CloseElement();

        // Hosts the dialogs raised through the injected IDialogService.
        builder.OpenComponent<DxDialogProvider>(2);
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "style", "margin-top: 30px;");

        builder.OpenComponent<DxLoadingPanel>(5);
        builder.AddComponentParameter(6, "IsContentBlocked", true);
        builder.AddComponentParameter(7, "ApplyBackgroundShading", true);
        builder.AddComponentParameter(8, "IndicatorAreaVisible", false);
        builder.AddComponentParameter(9, "Text", "Adatok szinkronizálása folyamatban...");
        // Visible and VisibleChanged form a two-way binding: when the panel changes its own
        // visibility, the callback stores the new value so the next render does not undo it.
        builder.AddComponentParameter(10, "Visible", LoadingPanelVisibility.Visible);
        builder.AddComponentParameter(11, "VisibleChanged", EventCallback.Factory.Create<bool>(this, visible => LoadingPanelVisibility.Visible = visible));
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(panelBuilder =>
        {
            panelBuilder.OpenComponent<DxTabs>(13);
            panelBuilder.AddComponentParameter(14, "ActiveTabIndexChanged", EventCallback.Factory.Create<int>(this, OnActiveTabChanged));
            // OnDemand renders a tab's content only once that tab is first activated, so grids on
            // unopened tabs are not built at start.
            panelBuilder.AddComponentParameter(15, "RenderMode", TabsRenderMode.OnDemand);
            panelBuilder.AddComponentParameter(16, "AllowTabReorder", true);
            panelBuilder.AddAttribute(17, "ChildContent", (RenderFragment)(tabsBuilder =>
            {
                tabsBuilder.OpenComponent<DxTabPage>(18);
                tabsBuilder.AddComponentParameter(19, "Text", "Termékek");
                tabsBuilder.AddAttribute(20, "ChildContent", (RenderFragment)(pageBuilder =>
                {
                    pageBuilder.OpenComponent<GridProductDtoTemplate>(21);
                    pageBuilder.AddComponentParameter(22, "ProductDtos", ProductDtos);
                    pageBuilder.AddComponentParameter(23, "IsMasterGrid", true);
                    pageBuilder.CloseComponent();
                }));
                tabsBuilder.CloseComponent();

                tabsBuilder.OpenComponent<DxTabPage>(24);
                tabsBuilder.AddComponentParameter(25, "Text", "Vásárlók");
                // Shown only to administrators; this tab carries no content.
                tabsBuilder.AddComponentParameter(26, "Visible", LoggedInModel.IsAdministrator);
                tabsBuilder.CloseComponent();

                tabsBuilder.OpenComponent<DxTabPage>(27);
                tabsBuilder.AddComponentParameter(28, "Text", "Rendelések");
                tabsBuilder.AddAttribute(29, "ChildContent", (RenderFragment)(pageBuilder =>
                {
                    pageBuilder.OpenComponent<GridDetailOrderDto>(30);
                    pageBuilder.AddComponentParameter(31, "OrderDtos", OrderDtos);
                    pageBuilder.AddComponentParameter(32, "IsMasterGrid", true);
                    pageBuilder.CloseComponent();
                }));
                tabsBuilder.CloseComponent();

                tabsBuilder.OpenComponent<DxTabPage>(33);
                tabsBuilder.AddComponentParameter(34, "Text", "Rendelés tételek");
                tabsBuilder.AddAttribute(35, "ChildContent", (RenderFragment)(pageBuilder =>
                {
                    pageBuilder.OpenComponent<GridDetailOrderItemDto>(36);
                    pageBuilder.AddComponentParameter(37, "OrderItemDtos", OrderItemDtos);
                    // The loaded product table itself: the products tab's grid takes ProductDtos as its
                    // working list and empties it when it moves to another list.
                    pageBuilder.AddComponentParameter(38, "ProductDtos", Database.ProductDtoTable);
                    pageBuilder.AddComponentParameter(39, "IsMasterGrid", true);
                    pageBuilder.CloseComponent();
                }));
                tabsBuilder.CloseComponent();

                tabsBuilder.OpenComponent<DxTabPage>(40);
                tabsBuilder.AddComponentParameter(41, "Text", "Mérések");
                tabsBuilder.AddAttribute(42, "ChildContent", (RenderFragment)(pageBuilder =>
                {
                    // Gets no data list from the page, only the master-grid flag.
                    pageBuilder.OpenComponent<GridDetailOrderItemPallets>(43);
                    pageBuilder.AddComponentParameter(44, "IsMasterGrid", true);
                    pageBuilder.CloseComponent();
                }));
                tabsBuilder.CloseComponent();
            }));
            panelBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }
}
