/*
 * Renders a partner grid in code through RenderTreeBuilder. It wraps GridPartnerBase in an info
 * panel and adds the columns, a detail row and a toolbar. IsMasterGrid switches the mode: a master
 * grid shows the info panel, toolbar and detail tabs and hides the command column, while a detail
 * grid does the reverse and hides the toolbar through CSS. The Grid reference is captured only
 * during rendering. Because of that, the reload called from OnInitializedAsync returns early, and
 * data reloads only through the toolbar's reload button.
 */
using TaldeLix.Blazor.Components.Components.Grids;
using TaldeLix.Core.Helpers;
using TaldeLix.Core.Loggers;
using TaldeLix.Utils.Extensions;
using DevExpress.Blazor;
using DraleLix.Common.Dtos;
using DraleLix.Common.Entities;
using SyvaTra.Shared.Databases;
using SyvaTra.Shared.Services.Loggers;
using SyvaTra.Shared.Services.SignalRs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SyvaTra.Shared.Components.Grids.Partners;

public class GridPartner : ComponentBase
{
    [Inject] public required DatabaseClient Database { get; set; }
    [Inject] private DraleLixSignalRClient DraleLixSignalRClient { get; set; } = null!;
    [Inject] private IEnumerable<IAcLogWriterClientBase> LogWriters { get; set; } = null!;

    [Parameter] public bool IsMasterGrid { get; set; }

    [Parameter] public AcObservableCollection<Partner>? Partners { get; set; } = null!;
    [Parameter] public AcObservableCollection<Shipping>? Shippings { get; set; } = null!;

    private bool EditItemsEnabled { get; set; }
    private string GridSearchText = "";
    private const string ExportFileName = "ExportResult";

    private int FocusedRowVisibleIndex { get; set; }

    private int _activeTabIndex;
    private LoggerClient<GridPartner> _logger = null!;

    public GridPartnerBase? Grid { get; set; }
    /// <summary>
    /// "hide-toolbar" is applied only to detail grids, which also skip building the toolbar.
    /// </summary>
    private string GridCss => IsMasterGrid ? string.Empty : "hide-toolbar";

    protected override async Task OnInitializedAsync()
    {
        // One logger fans out to every injected log writer and is handed to the inner grid.
        _logger = new LoggerClient<GridPartner>(LogWriters.ToArray());

        await ReloadDataFromDb(false);
    }

    /// <summary>
    /// Does nothing for detail grids or before the first render has captured Grid; with forceReload
    /// false it also does no reloading.
    /// </summary>
    private async Task ReloadDataFromDb(bool forceReload = false)
    {
        if (!IsMasterGrid) return;
        if (Grid is null) return;

        // The per-Partner semaphore serialises data source reloads; the grid is redrawn only after
        // the lock is released.
        using (await ObjectLock.GetSemaphore<Partner>().UseWaitAsync())
        {
            if (forceReload)
                await Grid.ReloadDataSourceAsync();
        }

        if(forceReload)
            Grid.Reload();
    }

    private async Task Grid_FocusedRowChanged(GridFocusedRowChangedEventArgs args)
    {
        if (Grid is null) return;

        // An edit on an existing row is saved before focus moves; an unsaved new row is left in
        // edit mode.
        if (Grid.IsEditing() && !Grid.IsEditingNewRow())
            await Grid.SaveChangesAsync();

        // Recording the focused row also turns on item editing, which stays on from the first
        // focus change.
        FocusedRowVisibleIndex = args.VisibleIndex;
        EditItemsEnabled = true;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MgGridWithInfoPanel>(0);
        builder.AddComponentParameter(1, "ShowInfoPanel", IsMasterGrid);
        // GridContent is passed as a fragment, so the inner grid is built inside the info panel
        // component.
        builder.AddAttribute(2, "GridContent", (RenderFragment)BuildGridContent);
        builder.CloseComponent();
    }

    private void BuildGridContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<GridPartnerBase>(3);
        builder.AddComponentParameter(4, "DataSource", Partners);
        builder.AddComponentParameter(5, "AutoSaveLayoutName", "GridPartner");
        builder.AddComponentParameter(6, "SignalRClient", DraleLixSignalRClient);
        builder.AddComponentParameter(7, "Logger", _logger);
        builder.AddComponentParameter(8, "CssClass", GridCss);
        builder.AddComponentParameter(9, "ValidationEnabled", false);
        builder.AddComponentParameter(10, "OnGridFocusedRowChanged", EventCallback.Factory.Create<GridFocusedRowChangedEventArgs>(this, Grid_FocusedRowChanged));
        builder.AddAttribute(11, "Columns", (RenderFragment)BuildColumns);
        // The sequence gaps match the numbers that the detail and toolbar builders use, 57–72 and
        // 74–76, so every sequence stays unique and stable.
        builder.AddAttribute(56, "DetailRowTemplate", (RenderFragment<GridDetailRowTemplateContext>)BuildDetailRow);
        builder.AddAttribute(73, "ToolbarTemplate", (RenderFragment<GridToolbarTemplateContext>)BuildToolbar);
        // Runs after each render, replacing Grid with the live inner grid instance.
        builder.AddComponentReferenceCapture(77, value => Grid = (GridPartnerBase)value);
        builder.CloseComponent();
    }

    private void BuildColumns(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxGridDataColumn>(12);
        builder.AddComponentParameter(13, "FieldName", "Id");
        builder.AddComponentParameter(14, "SortIndex", 0);
        builder.AddComponentParameter(15, "SortOrder", GridColumnSortOrder.Descending);
        builder.AddComponentParameter(16, "ReadOnly", true);
        builder.CloseComponent();

        AddDataColumn(builder, 18, "Name");
        AddDataColumn(builder, 21, "TaxId");
        AddDataColumn(builder, 24, "CertificationNumber");
        AddDataColumn(builder, 27, "PostalCode");
        AddDataColumn(builder, 30, "Country");
        AddDataColumn(builder, 33, "State");
        AddDataColumn(builder, 36, "County");
        AddDataColumn(builder, 39, "City");
        AddDataColumn(builder, 42, "Street");

        builder.OpenComponent<DxGridDataColumn>(45);
        builder.AddComponentParameter(46, "FieldName", "Created");
        builder.AddComponentParameter(47, "ReadOnly", true);
        builder.CloseComponent();

        builder.OpenComponent<DxGridDataColumn>(49);
        builder.AddComponentParameter(50, "FieldName", "Modified");
        builder.AddComponentParameter(51, "ReadOnly", true);
        builder.CloseComponent();

        // Edit commands appear only in detail grids.
        builder.OpenComponent<DxGridCommandColumn>(53);
        builder.AddComponentParameter(54, "Visible", !IsMasterGrid);
        builder.AddComponentParameter(55, "Width", "120");
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses two sequence numbers, so a column at 18 uses 18 and 19, and callers step by 3.
    /// </summary>
    private static void AddDataColumn(RenderTreeBuilder builder, int sequence, string fieldName)
    {
        builder.OpenComponent<DxGridDataColumn>(sequence);
        builder.AddComponentParameter(sequence + 1, "FieldName", fieldName);
        builder.CloseComponent();
    }

    private RenderFragment BuildDetailRow(GridDetailRowTemplateContext context) => builder =>
    {
        if (!IsMasterGrid) return;

        var partner = (Partner)context.DataItem;
        // A null partner or null document list gives empty tabs instead of an exception.
        var shippingDocuments = partner?.ShippingDocuments ?? new List<ShippingDocument>();

        builder.OpenComponent<DxTabs>(57);
        builder.AddAttribute(58, "ChildContent", (RenderFragment)(tabsBuilder =>
        {
            tabsBuilder.OpenComponent<DxTabPage>(59);
            tabsBuilder.AddComponentParameter(60, "Text", "Szállítólevelek");
            tabsBuilder.AddAttribute(61, "ChildContent", (RenderFragment)(pageBuilder =>
            {
                // A fresh collection is built every time the tab renders, so edits to it do not
                // reach partner.ShippingDocuments.
                var documents = new AcObservableCollection<ShippingDocument>(shippingDocuments);

                pageBuilder.OpenComponent<GridShippingDocument>(62);
                pageBuilder.AddComponentParameter(63, "ShippingDocuments", documents);
                pageBuilder.AddComponentParameter(64, "ParentDataItem", partner);
                pageBuilder.AddComponentParameter(65, "Partners", Partners);
                pageBuilder.CloseComponent();
            }));
            tabsBuilder.CloseComponent();

            tabsBuilder.OpenComponent<DxTabPage>(67);
            tabsBuilder.AddComponentParameter(68, "Text", "Szállítmány tételek");
            tabsBuilder.AddAttribute(69, "ChildContent", (RenderFragment)(pageBuilder =>
            {
                // Items from all documents are flattened into one list; for example, documents
                // with 2 and 3 items give 5, and a null item list counts as none.
                var items = new AcObservableCollection<ShippingItem>(shippingDocuments.SelectMany(sd => sd.ShippingItems ?? new List<ShippingItem>()));

                pageBuilder.OpenComponent<GridShippingItemTemplate>(70);
                pageBuilder.AddComponentParameter(71, "ShippingItems", items);
                pageBuilder.AddComponentParameter(72, "ParentDataItem", partner);
                pageBuilder.CloseComponent();
            }));
            tabsBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    };

    private RenderFragment BuildToolbar(GridToolbarTemplateContext context) => builder =>
    {
        if (!IsMasterGrid) return;

        builder.OpenComponent<MgGridToolbarTemplate>(74);
        builder.AddComponentParameter(75, "Grid", Grid);
        // The toolbar's reload forces a data source reload followed by a grid redraw.
        builder.AddComponentParameter(76, "OnReloadDataClick", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, () => ReloadDataFromDb(true)));
        builder.CloseComponent();
    };
}
