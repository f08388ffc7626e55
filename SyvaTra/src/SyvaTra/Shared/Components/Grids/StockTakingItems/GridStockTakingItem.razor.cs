/*
 * Wrapper that renders the stock taking item grid inside an info panel, with fixed columns and the
 * injected SignalR client and a logger built from the injected log writers. In master mode it
 * shows the info panel and a toolbar whose only enabled action is reload. In detail mode the
 * toolbar is hidden by CSS and a command column appears. The inner grid instance is captured into
 * Grid, which the reload and focus handlers rely on. A focus change first saves any pending edit
 * of an existing row, then records the new focused index.
 */
using TaldeLix.Blazor.Components.Components.Grids;
using TaldeLix.Services.SignalRs;
using DraleLix.Common.Entities;
using SyvaTra.Shared.Databases;
using SyvaTra.Shared.Services.Loggers;
using SyvaTra.Shared.Services.SignalRs;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SyvaTra.Shared.Components.Grids.StockTakingItems;

public class GridStockTakingItem : ComponentBase
{
    private const string ExportFileName = "ExportResult";
    private string GridSearchText = "";

    #region private fields

    private int _activeTabIndex;
    /// <summary>
    /// Assigned synchronously at the start of OnInitializedAsync, before the first render hands it
    /// to the grid.
    /// </summary>
    private LoggerClient<GridStockTakingItem> _logger = null!;

    #endregion private fields

    #region injects

    [Inject] public required DatabaseClient Database { get; set; }

    #endregion injects

    #region parameters

    /// <summary>
    /// Chooses between the master layout (info panel, toolbar, reload) and the detail layout
    /// (hidden toolbar, visible command column).
    /// </summary>
    [Parameter] public bool IsMasterGrid { get; set; }
    [Parameter] public TaldeLix.Core.Helpers.AcObservableCollection<Partner> Partners { get; set; } = null!;
    [Parameter] public TaldeLix.Core.Helpers.AcObservableCollection<Shipping> Shippings { get; set; } = null!;

    #endregion parameters
    
    private bool EditItemsEnabled { get; set; }
    /// <summary>
    /// Visible index of the row focused last, updated on every focus change.
    /// </summary>
    private int FocusedRowVisibleIndex { get; set; }

    /// <summary>
    /// Filled by the reference capture when the inner grid renders; until then it is null, which is
    /// why the reload and focus handlers check it.
    /// </summary>
    public GridStockTakingItemBase Grid { get; set; } = null!;

    /// <summary>
    /// "hide-toolbar" is applied only to detail grids.
    /// </summary>
    private string GridCss => IsMasterGrid ? string.Empty : "hide-toolbar";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MgGridWithInfoPanel>(0);
        builder.AddComponentParameter(1, "ShowInfoPanel", IsMasterGrid);
        builder.AddAttribute(2, "GridContent", (RenderFragment)(gridBuilder =>
        {
            gridBuilder.OpenComponent<GridStockTakingItemBase>(3);
            gridBuilder.AddComponentParameter(4, "AutoSaveLayoutName", "GridStockTakingItem");
            gridBuilder.AddComponentParameter(5, "SignalRClient", (AcSignalRClientBase)DraleLixSignalRClient);
            gridBuilder.AddComponentParameter(6, "Logger", (LoggerClient)_logger);
            gridBuilder.AddComponentParameter(7, "CssClass", GridCss);
            gridBuilder.AddComponentParameter(8, "ValidationEnabled", false);
            gridBuilder.AddComponentParameter(9, "OnGridFocusedRowChanged", EventCallback.Factory.Create<GridFocusedRowChangedEventArgs>(this, Grid_FocusedRowChanged));
            gridBuilder.AddAttribute(10, "Columns", (RenderFragment)(columnsBuilder =>
            {
                // SortIndex 0 with descending order puts the highest Id first unless the user
                // sorts differently.
                columnsBuilder.OpenComponent<DxGridDataColumn>(11);
                columnsBuilder.AddComponentParameter(12, "FieldName", "Id");
                columnsBuilder.AddComponentParameter(13, "SortIndex", 0);
                columnsBuilder.AddComponentParameter(14, "SortOrder", GridColumnSortOrder.Descending);
                columnsBuilder.AddComponentParameter(15, "ReadOnly", true);
                columnsBuilder.CloseComponent();

                columnsBuilder.OpenComponent<DxGridDataColumn>(17);
                columnsBuilder.AddComponentParameter(18, "FieldName", "StockTakingId");
                columnsBuilder.AddComponentParameter(19, "TextAlignment", GridTextAlignment.Left);
                columnsBuilder.AddComponentParameter(20, "Caption", "Leltár Id");
                columnsBuilder.CloseComponent();

                columnsBuilder.OpenComponent<DxGridDataColumn>(22);
                // Dotted path reads the related StockTaking's start time; "g" gives the short
                // general date and time.
                columnsBuilder.AddComponentParameter(23, "FieldName", "StockTaking.StartDateTime");
                columnsBuilder.AddComponentParameter(24, "Visible", true);
                columnsBuilder.AddComponentParameter(25, "DisplayFormat", "g");
                columnsBuilder.AddComponentParameter(26, "Caption", "Leltár időpontja");
                columnsBuilder.CloseComponent();

                columnsBuilder.OpenComponent<DxGridDataColumn>(28);
                columnsBuilder.AddComponentParameter(29, "FieldName", "Product.Name");
                columnsBuilder.AddComponentParameter(30, "Caption", "ProductName");
                columnsBuilder.CloseComponent();

                columnsBuilder.OpenComponent<DxGridDataColumn>(32);
                columnsBuilder.AddComponentParameter(33, "FieldName", "OriginalStockQuantity");
                columnsBuilder.CloseComponent();

                columnsBuilder.OpenComponent<DxGridDataColumn>(35);
                columnsBuilder.AddComponentParameter(36, "FieldName", "InProcessOrdersQuantity");
                columnsBuilder.CloseComponent();

                columnsBuilder.OpenComponent<DxGridDataColumn>(38);
                columnsBuilder.AddComponentParameter(39, "FieldName", "TotalOriginalQuantity");
                columnsBuilder.CloseComponent();

                columnsBuilder.OpenComponent<DxGridDataColumn>(41);
                columnsBuilder.AddComponentParameter(42, "FieldName", "MeasuredStockQuantity");
                columnsBuilder.CloseComponent();

                columnsBuilder.OpenComponent<DxGridDataColumn>(44);
                columnsBuilder.AddComponentParameter(45, "FieldName", "OriginalNetWeight");
                columnsBuilder.CloseComponent();

                columnsBuilder.OpenComponent<DxGridDataColumn>(47);
                columnsBuilder.AddComponentParameter(48, "FieldName", "MeasuredNetWeight");
                columnsBuilder.CloseComponent();

                columnsBuilder.OpenComponent<DxGridDataColumn>(50);
                columnsBuilder.AddComponentParameter(51, "FieldName", "QuantityDiff");
                columnsBuilder.CloseComponent();

                columnsBuilder.OpenComponent<DxGridDataColumn>(53);
                columnsBuilder.AddComponentParameter(54, "FieldName", "NetWeightDiff");
                columnsBuilder.CloseComponent();

                columnsBuilder.OpenComponent<DxGridDataColumn>(56);
                columnsBuilder.AddComponentParameter(57, "FieldName", "IsMeasurable");
                columnsBuilder.CloseComponent();

                columnsBuilder.OpenComponent<DxGridDataColumn>(59);
                columnsBuilder.AddComponentParameter(60, "FieldName", "IsMeasured");
                columnsBuilder.CloseComponent();

                columnsBuilder.OpenComponent<DxGridDataColumn>(62);
                columnsBuilder.AddComponentParameter(63, "FieldName", "IsInvalid");
                columnsBuilder.CloseComponent();

                columnsBuilder.OpenComponent<DxGridDataColumn>(65);
                columnsBuilder.AddComponentParameter(66, "FieldName", "Created");
                columnsBuilder.AddComponentParameter(67, "ReadOnly", true);
                columnsBuilder.AddComponentParameter(68, "Visible", false);
                columnsBuilder.AddComponentParameter(69, "DisplayFormat", "g");
                columnsBuilder.CloseComponent();

                columnsBuilder.OpenComponent<DxGridDataColumn>(71);
                columnsBuilder.AddComponentParameter(72, "FieldName", "Modified");
                columnsBuilder.AddComponentParameter(73, "ReadOnly", true);
                columnsBuilder.AddComponentParameter(74, "DisplayFormat", "g");
                columnsBuilder.CloseComponent();

                // Edit buttons appear only in detail mode; master mode has no row commands.
                columnsBuilder.OpenComponent<DxGridCommandColumn>(76);
                columnsBuilder.AddComponentParameter(77, "Visible", !IsMasterGrid);
                columnsBuilder.AddComponentParameter(78, "Width", "120");
                columnsBuilder.CloseComponent();
            }));
            // The toolbar renders only for master grids, with new, edit and delete off; its reload
            // passes forceReload true, the one call that actually refetches.
            gridBuilder.AddAttribute(79, "ToolbarTemplate", (RenderFragment<GridToolbarTemplateContext>)(context => toolbarBuilder =>
            {
                if (IsMasterGrid)
                {
                    toolbarBuilder.OpenComponent<MgGridToolbarTemplate>(80);
                    toolbarBuilder.AddComponentParameter(81, "Grid", (IMgGridBase)Grid);
                    toolbarBuilder.AddComponentParameter(82, "OnReloadDataClick", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, () => ReloadDataFromDb(true)));
                    toolbarBuilder.AddComponentParameter(83, "EnableDelete", false);
                    toolbarBuilder.AddComponentParameter(84, "EnableEdit", false);
                    toolbarBuilder.AddComponentParameter(85, "EnableNew", false);
                    toolbarBuilder.CloseComponent();
                }
            }));
            // Gives the toolbar and both handlers access to the rendered grid instance.
            gridBuilder.AddComponentReferenceCapture(86, value => Grid = (GridStockTakingItemBase)value);
            gridBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The initial reload passes no forceReload and Grid is still null before the first render, so
    /// that call returns without loading anything.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _logger = new LoggerClient<GridStockTakingItem>([.. LogWriters]);
        await ReloadDataFromDb();
    }

    /// <summary>
    /// Returns early for detail grids, a missing grid, or no force; otherwise it refetches the data
    /// source, then calls Reload so the grid redraws.
    /// </summary>
    private async Task ReloadDataFromDb(bool forceReload = false)
    {
        if (!IsMasterGrid) return;
        if (Grid == null) return;
        // Without forceReload this method does nothing; with it the items are fetched again.
        if (!forceReload) return;
        await Grid.ReloadDataSourceAsync();
        Grid.Reload();
    }

    /// <summary>
    /// An open edit of an existing row is saved before focus moves, while an edit of a new row is
    /// left as is; then the focused index is stored and edit items are enabled.
    /// </summary>
    private async Task Grid_FocusedRowChanged(GridFocusedRowChangedEventArgs args)
    {
        if (Grid == null) return;
        if (Grid.IsEditing() && !Grid.IsEditingNewRow()) await Grid.SaveChangesAsync();

        FocusedRowVisibleIndex = args.VisibleIndex;
        EditItemsEnabled = true;
    }

    #region ExportToFile section

    /// <summary>
    /// Passed to the inner grid as its SignalR client in BuildRenderTree.
    /// </summary>
    [Inject] private DraleLixSignalRClient DraleLixSignalRClient { get; set; } = null!;
    /// <summary>
    /// Every registered writer is copied into an array when the logger is created.
    /// </summary>
    [Inject] private IEnumerable<TaldeLix.Core.Loggers.IAcLogWriterClientBase> LogWriters { get; set; } = null!;

    #endregion ExportToFile section
}
