/*
 * Renders the stock quantity history grid inside an info-panel wrapper and feeds it data. As a
 * master grid, with no parent item, it shows the info panel, the product column and a toolbar
 * whose reload button reloads both the product list and the grid's data. As a detail grid under a
 * parent item, it hides the toolbar through a CSS class and leaves loading to the inner grid. The
 * inner GridStockQuantityHistoryDtoBase is reached through a reference captured at render time, so
 * ReloadDataFromDb only touches it after the first render.
 */
using TaldeLix.Blazor.Components.Components.Grids;
using TaldeLix.Core.Interfaces;
using TaldeLix.Core.Loggers;
using TaldeLix.Utils.Extensions;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using DraleLix.Common.Dtos;
using SyvaTra.Shared.Databases;
using SyvaTra.Shared.Services.Loggers;
using SyvaTra.Shared.Services.SignalRs;

namespace SyvaTra.Shared.Components.Grids.Products;

public class GridStockQuantityHistoryDtoTemplate : ComponentBase
{
    /// <summary>
    /// Built in OnInitializedAsync from the injected log writers and handed to the inner grid as
    /// its Logger, so it is null until initialization has run.
    /// </summary>
    private LoggerClient<GridStockQuantityHistoryDtoTemplate> _logger = null!;

    [Inject] public required DatabaseClient Database { get; set; }

    /// <summary>
    /// Handed to the inner grid as its SignalRClient.
    /// </summary>
    [Inject] private DraleLixSignalRClient DraleLixSignalRClient { get; set; } = null!;

    [Inject] private IEnumerable<IAcLogWriterClientBase> LogWriters { get; set; } = null!;

    /// <summary>
    /// Passed unchanged to the inner grid, which falls back to the parent's Id when this is empty.
    /// </summary>
    [Parameter] public object[] ContextIds { get; set; } = null!;
    /// <summary>
    /// Null makes this a master grid; any value makes it a detail grid of that parent.
    /// </summary>
    [Parameter] public IId<int> ParentDataItem { get; set; } = null!;

    /// <summary>
    /// Lookup list for the product combo box; a master grid loads it from the database when it is
    /// null or empty.
    /// </summary>
    [Parameter] public IEnumerable<ProductDto>? ProductDtos { get; set; }

    /// <summary>
    /// Handed to the inner grid as its DataSource; the cast to IList passes the same list object,
    /// not a copy.
    /// </summary>
    [Parameter] public List<StockQuantityHistoryDto> StockQuantityHistoryDtos { get; set; } = null!;

    public bool IsMasterGrid => ParentDataItem is null;

    /// <summary>
    /// Detail grids get the hide-toolbar class, which matches the toolbar template that renders
    /// nothing for them.
    /// </summary>
    private string GridCss => IsMasterGrid ? string.Empty : "hide-toolbar";

    /// <summary>
    /// Set by the reference capture during rendering, so it is null until the first render.
    /// </summary>
    public GridStockQuantityHistoryDtoBase Grid { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MgGridWithInfoPanel>(0);
        __builder.AddComponentParameter(1, "ShowInfoPanel", IsMasterGrid);
        __builder.AddAttribute(2, "GridContent", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenComponent<GridStockQuantityHistoryDtoBase>(3);
            __builder2.AddComponentParameter(4, "ContextIds", ContextIds);
            __builder2.AddComponentParameter(5, "ParentDataItem", ParentDataItem);
            __builder2.AddComponentParameter(6, "DataSource", (IList<StockQuantityHistoryDto>)StockQuantityHistoryDtos);
            __builder2.AddComponentParameter(7, "AutoSaveLayoutName", "GridStockQuantityHistoryDto");
            __builder2.AddComponentParameter(8, "SignalRClient", DraleLixSignalRClient);
            __builder2.AddComponentParameter(9, "Logger", _logger);
            __builder2.AddComponentParameter(10, "CssClass", GridCss);
            __builder2.AddComponentParameter(11, "ValidationEnabled", false);
            __builder2.AddAttribute(12, "Columns", (RenderFragment)(__builder3 =>
            {
                // The Id column carries the default sort, highest Id first, and it is the only
                // column with a SortIndex.
                __builder3.OpenComponent<DxGridDataColumn>(13);
                __builder3.AddComponentParameter(14, "FieldName", "Id");
                __builder3.AddComponentParameter(15, "Width", "125");
                __builder3.AddComponentParameter(16, "SortIndex", 0);
                __builder3.AddComponentParameter(17, "SortOrder", GridColumnSortOrder.Descending);
                __builder3.AddComponentParameter(18, "ReadOnly", true);
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(19, "\r\n\r\n\t\t\t\t");
                __builder3.OpenComponent<DxGridDataColumn>(20);
                __builder3.AddComponentParameter(21, "FieldName", "ProductId");
                __builder3.AddComponentParameter(22, "ReadOnly", true);
                // The product column is hidden in a detail grid, where the rows are already scoped
                // to the parent item.
                __builder3.AddComponentParameter(23, "Visible", IsMasterGrid);
                __builder3.AddAttribute(24, "EditSettings", (RenderFragment)(__builder4 =>
                {
                    __builder4.OpenComponent<DxComboBoxSettings>(25);
                    // The combo box shows the product Name for each ProductId using the
                    // ProductDtos list; in a detail grid that list can be null, because
                    // ReloadDataFromDb loads it only for master grids.
                    __builder4.AddComponentParameter(26, "Data", (object?)ProductDtos);
                    __builder4.AddComponentParameter(27, "ValueFieldName", "Id");
                    __builder4.AddComponentParameter(28, "TextFieldName", "Name");
                    __builder4.AddComponentParameter(29, "DropDownBodyCssClass", "dd-body-class");
                    __builder4.AddComponentParameter(30, "ListRenderMode", ListRenderMode.Entire);
                    __builder4.AddComponentParameter(31, "SearchMode", ListSearchMode.AutoSearch);
                    __builder4.AddComponentParameter(32, "SearchFilterCondition", ListSearchFilterCondition.Contains);
                    __builder4.AddComponentParameter(33, "ClearButtonDisplayMode", DataEditorClearButtonDisplayMode.Auto);
                    __builder4.CloseComponent();
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(34, "\r\n\t\t\t\t");
                __builder3.OpenComponent<DxGridDataColumn>(35);
                __builder3.AddComponentParameter(36, "FieldName", "QuantityAdjustment");
                __builder3.AddComponentParameter(37, "Width", "135");
                __builder3.AddComponentParameter(38, "Caption", "Adj. Quantity");
                __builder3.AddComponentParameter(39, "ReadOnly", true);
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(40, "\r\n\t\t\t\t");
                __builder3.OpenComponent<DxGridDataColumn>(41);
                __builder3.AddComponentParameter(42, "FieldName", "StockQuantity");
                __builder3.AddComponentParameter(43, "Width", "135");
                __builder3.AddComponentParameter(44, "ReadOnly", true);
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(45, "\r\n\r\n\t\t\t\t");
                __builder3.OpenComponent<DxGridDataColumn>(46);
                __builder3.AddComponentParameter(47, "FieldName", "StockQuantityHistoryId");
                __builder3.AddComponentParameter(48, "Width", "135");
                __builder3.AddComponentParameter(49, "Caption", "SqhId");
                __builder3.AddComponentParameter(50, "ReadOnly", true);
                __builder3.AddComponentParameter(51, "Visible", false);
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(52, "\r\n\t\t\t\t");
                __builder3.OpenComponent<DxGridDataColumn>(53);
                __builder3.AddComponentParameter(54, "FieldName", "NetWeightAdjustment");
                __builder3.AddComponentParameter(55, "Width", "135");
                __builder3.AddComponentParameter(56, "Caption", "Adj. NetWeight(kg)");
                __builder3.AddComponentParameter(57, "ReadOnly", true);
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(58, "\r\n\t\t\t\t");
                __builder3.OpenComponent<DxGridDataColumn>(59);
                __builder3.AddComponentParameter(60, "FieldName", "NetWeight");
                __builder3.AddComponentParameter(61, "Width", "135");
                __builder3.AddComponentParameter(62, "Caption", "Net Weight(kg)");
                __builder3.AddComponentParameter(63, "ReadOnly", true);
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(64, "\r\n\r\n\t\t\t\t");
                __builder3.OpenComponent<DxGridDataColumn>(65);
                __builder3.AddComponentParameter(66, "FieldName", "Message");
                __builder3.AddComponentParameter(67, "ReadOnly", true);
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(68, "\r\n\t\t\t\t");
                __builder3.OpenComponent<DxGridDataColumn>(69);
                __builder3.AddComponentParameter(70, "FieldName", "IsInconsistent");
                __builder3.AddComponentParameter(71, "Width", "105");
                __builder3.AddComponentParameter(72, "Caption", "Inconsistent");
                __builder3.AddComponentParameter(73, "ReadOnly", true);
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(74, "\r\n\t\t\t\t");
                __builder3.OpenComponent<DxGridDataColumn>(75);
                __builder3.AddComponentParameter(76, "FieldName", "CombinationId");
                __builder3.AddComponentParameter(77, "Width", "125");
                __builder3.AddComponentParameter(78, "ReadOnly", true);
                __builder3.AddComponentParameter(79, "Visible", false);
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(80, "\r\n\t\t\t\t");
                __builder3.OpenComponent<DxGridDataColumn>(81);
                __builder3.AddComponentParameter(82, "FieldName", "WarehouseId");
                __builder3.AddComponentParameter(83, "Width", "125");
                __builder3.AddComponentParameter(84, "ReadOnly", true);
                __builder3.AddComponentParameter(85, "Visible", false);
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(86, "\r\n\r\n\t\t\t\t");
                __builder3.OpenComponent<DxGridDataColumn>(87);
                __builder3.AddComponentParameter(88, "FieldName", "CreatedOnUtc");
                __builder3.AddComponentParameter(89, "Width", "150");
                __builder3.AddComponentParameter(90, "Caption", "Created");
                __builder3.AddComponentParameter(91, "ReadOnly", true);
                // The .NET "g" format shows the date with a short time.
                __builder3.AddComponentParameter(92, "DisplayFormat", "g");
                __builder3.CloseComponent();
            }));
            __builder2.AddAttribute(93, "ToolbarTemplate", (RenderFragment<GridToolbarTemplateContext>)(context => __builder3 =>
            {
                // Detail grids render an empty toolbar.
                if (IsMasterGrid)
                {
                    __builder3.OpenComponent<MgGridToolbarTemplate>(94);
                    __builder3.AddComponentParameter(95, "Grid", (IMgGridBase)Grid);
                    // The reload button forces a full reload of both the products and the grid
                    // data.
                    __builder3.AddComponentParameter(96, "OnReloadDataClick", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, () => ReloadDataFromDb(true)));
                    // Every column is read only, so delete, edit and new are all turned off.
                    __builder3.AddComponentParameter(97, "EnableDelete", false);
                    __builder3.AddComponentParameter(98, "EnableEdit", false);
                    __builder3.AddComponentParameter(99, "EnableNew", false);
                    __builder3.CloseComponent();
                }
            }));
            // Keeps the inner grid in Grid, where the toolbar and ReloadDataFromDb use it.
            __builder2.AddComponentReferenceCapture(100, value => Grid = (GridStockQuantityHistoryDtoBase)value);
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        _logger = new LoggerClient<GridStockQuantityHistoryDtoTemplate>([..LogWriters]);
        // This first load runs before any render, so Grid is still null and only the product list
        // is fetched.
        await ReloadDataFromDb(false);
    }

    /// <summary>
    /// For a master grid, loads the product lookup and, when forced, reloads the inner grid's data
    /// source and refreshes it. It is called with false on initialization and with true from the
    /// toolbar.
    /// </summary>
    public async Task ReloadDataFromDb(bool forceReload = false)
    {
        // A detail grid loads nothing here, even when forced.
        if (!IsMasterGrid) return;

        // 1. Prioritás: Adatok betöltése (mindig elvégezzük, ha szükséges)
        if ((ProductDtos is null || !ProductDtos.Any()) || forceReload)
        {
            // LoadDataAsync gets !forceReload: true on a first load, false when the toolbar forces
            // one.
            ProductDtos = await Database.ProductDtoTable.LoadDataAsync(!forceReload);
        }

        // Without a force, or before Grid is captured, the work ends after the product list.
        if (Grid is null || !forceReload) return;

        // The data source reload waits on the lock that ObjectLock hands out for
        // StockQuantityHistoryDto, and the using block releases it whether the reload finishes or
        // throws.
        using (await ObjectLock.GetSemaphore<StockQuantityHistoryDto>().UseWaitAsync())
        {
            // forceReload is always true here, since the return above ends every unforced call.
            if (forceReload) await Grid.ReloadDataSourceAsync();
        }

        // The grid refresh runs after the lock is released, so the lock is held only for the data
        // source reload.
        if (forceReload) Grid.Reload();
    }
}
