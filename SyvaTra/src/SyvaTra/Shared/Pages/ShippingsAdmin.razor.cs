/*
 * Shows an admin page at /ShippingsAdmin for users with the revisor role. It lays out products,
 * partners, shipments, shipping documents, their items and pallet measurements as grids on six
 * tabs. Initialization checks the role first and redirects other users to the login page.
 * Otherwise it turns the loading panel on, builds a logger from the injected writers and calls
 * RefreshOrdersFromDb with the current local time. The page owns the data collections and hands
 * the same instances to several grids. It also keeps a reference to each grid it renders, captured
 * into private fields during rendering.
 */
using TaldeLix.Core.Helpers;
using TaldeLix.Core.Loggers;
using DevExpress.Blazor;
using DraleLix.Common.Entities;
using DraleLix.Common.Models;
using SyvaTra.Shared.Components;
using SyvaTra.Shared.Components.Grids.Partners;
using SyvaTra.Shared.Components.Grids.Shippings;
using SyvaTra.Shared.Databases;
using SyvaTra.Shared.Services.Loggers;
using SyvaTra.Shared.Services.SignalRs;
using Mango.Nop.Core.Loggers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SyvaTra.Shared.Pages;

[Route("/ShippingsAdmin")]
public class ShippingsAdmin : ComponentBase
{
    [Inject] public required IEnumerable<IAcLogWriterClientBase> LogWriters { get; set; }
    [Inject] public required DraleLixSignalRClient DraleLixSignalRClient { get; set; }
    [Inject] public required NavigationManager NavManager { get; set; }
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] public required LoggedInModel LoggedInModel { get; set; }
    [Inject] public required DatabaseClient Database { get; set; }

    /// <summary>
    /// The reference captures in BuildRenderTree fill these fields. Because the tabs render on
    /// demand, each field stays null until its tab has been opened once, so any code that reads
    /// them must allow for null.
    /// </summary>
    GridProductDtoTemplate gridProductDtoTemplate = null!;
    GridPartner gridPartner = null!;    
    GridShipping gridShipping = null!;
    GridShippingDocument gridShippingDocument = null!;
    GridShippingItemTemplate gridShippingItemTemplate = null!;
    GridShippingItemPallets gridShippingItemPallet = null!;

    private ILogger _logger = null!;

    public int ActiveTabIndex;

    /// <summary>
    /// Each collection is created once here, and the same instance goes to every grid that lists
    /// it: Partners to three grids, and Shippings and ShippingDocuments to two each.
    /// </summary>
    public AcObservableCollection<Shipping> Shippings { get; set; } = new();
    public AcObservableCollection<ShippingDocument> ShippingDocuments { get; set; } = new();
    public AcObservableCollection<ShippingItem> ShippingItems { get; set; } = new();
    /// <summary>
    /// A plain list, unlike the observable collections above, passed only to the measurements grid.
    /// </summary>
    public List<ShippingItemPallet> ShippingItemPallets { get; set; } = [];
    public AcObservableCollection<Partner> Partners { get; set; } = new();

    public bool AutoCollapseDetailRow { get; set; }

    protected override async Task OnInitializedAsync()
    {
        // With forceLoad false, navigation stays inside the running app. The call returns, so the
        // method leaves explicitly right after it.
        if (!LoggedInModel.IsRevisor)
        {
            NavManager.NavigateTo("/Login", forceLoad: false);
            return;
        }
        
        // Turned on before any loading starts; RefreshOrdersFromDb turns it off again at its end.
        LoadingPanelVisibility.Visible = true;

        _logger = new LoggerClient<ShippingsAdmin>(LogWriters.ToArray());
        
        _logger.Info(nameof(OnInitializedAsync));
        
        // DateTime.Now is the local time of the machine running this code.
        await RefreshOrdersFromDb(DateTime.Now);
        await base.OnInitializedAsync();
    }

    /// <summary>
    /// Keeps the loading-panel pattern: visible at the start and hidden at the end, so the panel is
    /// off once the refresh returns.
    /// </summary>
    private async Task RefreshOrdersFromDb(DateTime dateTime)
    {
        LoadingPanelVisibility.Visible = true;

        LoadingPanelVisibility.Visible = false;
    }

    /// <summary>
    /// DxTabs calls this through ActiveTabIndexChanged; the index is stored but not passed back to
    /// the tabs. Nothing between turning the panel on and off awaits, so no render happens while it
    /// is on.
    /// </summary>
    protected async Task OnActiveTabChanged(int activeTabIndex)
    {
        ActiveTabIndex = activeTabIndex;
        LoadingPanelVisibility.Visible = true;

        switch (ActiveTabIndex)
        {
            case 0:
                break;

            case 1:
                break;

            case 2:
                break;

            case 3:
                break;

            case 4:
                break;
        }
        
        LoadingPanelVisibility.Visible = false;
    }

    /// <summary>
    /// Literal sequence numbers, unique and rising through the nested fragments, let Blazor's diff
    /// pair frames across renders. A new frame takes its own fresh number.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "h3");
        builder.AddContent(1, "Szállítmányok - Adminisztrátor");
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
        // Two-way binding with the callback below: when the panel changes its visibility, the new
        // value is stored so the next render keeps it.
        builder.AddComponentParameter(10, "Visible", LoadingPanelVisibility.Visible);
        builder.AddComponentParameter(11, "VisibleChanged", EventCallback.Factory.Create<bool>(this, visible => LoadingPanelVisibility.Visible = visible));
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(panelBuilder =>
        {
            panelBuilder.OpenComponent<DxTabs>(13);
            panelBuilder.AddComponentParameter(14, "ActiveTabIndexChanged", EventCallback.Factory.Create<int>(this, OnActiveTabChanged));
            // OnDemand builds a tab's grid only when the tab is first activated, which is also
            // when its reference capture runs.
            panelBuilder.AddComponentParameter(15, "RenderMode", TabsRenderMode.OnDemand);
            panelBuilder.AddComponentParameter(16, "AllowTabReorder", true);
            panelBuilder.AddAttribute(17, "ChildContent", (RenderFragment)(tabsBuilder =>
            {
                tabsBuilder.OpenComponent<DxTabPage>(18);
                tabsBuilder.AddComponentParameter(19, "Text", "Termékek");
                tabsBuilder.AddAttribute(20, "ChildContent", (RenderFragment)(pageBuilder =>
                {
                    pageBuilder.OpenComponent<GridProductDtoTemplate>(21);
                    // Unlike on the orders page, no product list is passed here; the grid gets
                    // only the master-grid flag and the reference capture.
                    pageBuilder.AddComponentParameter(22, "IsMasterGrid", true);
                    pageBuilder.AddComponentReferenceCapture(23, component => gridProductDtoTemplate = (GridProductDtoTemplate)component);
                    pageBuilder.CloseComponent();
                }));
                tabsBuilder.CloseComponent();

                tabsBuilder.OpenComponent<DxTabPage>(24);
                tabsBuilder.AddComponentParameter(25, "Text", "Beszállítók");
                // Shown only to administrators.
                tabsBuilder.AddComponentParameter(26, "Visible", LoggedInModel.IsAdministrator);
                tabsBuilder.AddAttribute(27, "ChildContent", (RenderFragment)(pageBuilder =>
                {
                    pageBuilder.OpenComponent<GridPartner>(28);
                    pageBuilder.AddComponentParameter(29, "Partners", Partners);
                    pageBuilder.AddComponentParameter(30, "IsMasterGrid", true);
                    pageBuilder.AddComponentReferenceCapture(31, component => gridPartner = (GridPartner)component);
                    pageBuilder.CloseComponent();
                }));
                tabsBuilder.CloseComponent();

                tabsBuilder.OpenComponent<DxTabPage>(32);
                tabsBuilder.AddComponentParameter(33, "Text", "Szállítmányok");
                tabsBuilder.AddAttribute(34, "ChildContent", (RenderFragment)(pageBuilder =>
                {
                    pageBuilder.OpenComponent<GridShipping>(35);
                    pageBuilder.AddComponentParameter(36, "Shippings", Shippings);
                    pageBuilder.AddComponentParameter(37, "Partners", Partners);
                    pageBuilder.AddComponentParameter(38, "IsMasterGrid", true);
                    pageBuilder.AddComponentReferenceCapture(39, component => gridShipping = (GridShipping)component);
                    pageBuilder.CloseComponent();
                }));
                tabsBuilder.CloseComponent();

                tabsBuilder.OpenComponent<DxTabPage>(40);
                tabsBuilder.AddComponentParameter(41, "Text", "Szállítólevelek");
                tabsBuilder.AddAttribute(42, "ChildContent", (RenderFragment)(pageBuilder =>
                {
                    // Receives the documents together with the shipments and partners lists.
                    // Neither this grid nor the item grid below gets the master-grid flag.
                    pageBuilder.OpenComponent<GridShippingDocument>(43);
                    pageBuilder.AddComponentParameter(44, "ShippingDocuments", ShippingDocuments);
                    pageBuilder.AddComponentParameter(45, "Shippings", Shippings);
                    pageBuilder.AddComponentParameter(46, "Partners", Partners);
                    pageBuilder.AddComponentReferenceCapture(47, component => gridShippingDocument = (GridShippingDocument)component);
                    pageBuilder.CloseComponent();
                }));
                tabsBuilder.CloseComponent();

                tabsBuilder.OpenComponent<DxTabPage>(48);
                tabsBuilder.AddComponentParameter(49, "Text", "Szállítólevél tételek");
                tabsBuilder.AddAttribute(50, "ChildContent", (RenderFragment)(pageBuilder =>
                {
                    // Gets the items together with the shared document collection that the
                    // documents grid also holds.
                    pageBuilder.OpenComponent<GridShippingItemTemplate>(51);
                    pageBuilder.AddComponentParameter(52, "ShippingItems", ShippingItems);
                    pageBuilder.AddComponentParameter(53, "ShippingDocuments", ShippingDocuments);
                    pageBuilder.AddComponentReferenceCapture(54, component => gridShippingItemTemplate = (GridShippingItemTemplate)component);
                    pageBuilder.CloseComponent();
                }));
                tabsBuilder.CloseComponent();

                tabsBuilder.OpenComponent<DxTabPage>(55);
                tabsBuilder.AddComponentParameter(56, "Text", "Mérések");
                tabsBuilder.AddAttribute(57, "ChildContent", (RenderFragment)(pageBuilder =>
                {
                    pageBuilder.OpenComponent<GridShippingItemPallets>(58);
                    pageBuilder.AddComponentParameter(59, "IsMasterGrid", true);
                    // The pallet list is passed as a parameter alongside the master-grid flag.
                    pageBuilder.AddComponentParameter(60, "ShippingItemPallets", ShippingItemPallets);
                    pageBuilder.AddComponentReferenceCapture(61, component => gridShippingItemPallet = (GridShippingItemPallets)component);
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
