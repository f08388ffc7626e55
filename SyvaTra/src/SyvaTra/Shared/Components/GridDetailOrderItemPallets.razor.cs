/*
 * Renders a DevExpress-based grid of order item pallets, building it in C# rather than markup, in
 * one of two modes. Master mode shows 15 rows per page, a filter row, a group panel and a reload
 * toolbar, and it loads its own data. Detail mode shows 50 rows per page, adds the hide-toolbar
 * CSS class and a command column, and shows only the list its parent passes in. BuildRenderTree
 * plugs the column, toolbar and group-summary fragments into MgGridBase and captures the grid
 * instance. ReloadDataFromDb uses that instance to reveal the product columns and refresh the
 * grid.
 */
using TaldeLix.Blazor.Components.Components.Grids;
using TaldeLix.Utils;
using TaldeLix.Utils.Extensions;
using DevExpress.Blazor;
using DraleLix.Common;
using DraleLix.Common.Dtos;
using DraleLix.Common.Entities;
using DraleLix.Common.Models;
using SyvaTra.Shared.Databases;
using SyvaTra.Shared.Services.SignalRs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;

namespace SyvaTra.Shared.Components;

public class GridDetailOrderItemPallets : ComponentBase
{
    [Parameter] public bool IsMasterGrid { get; set; }
    /// <summary>
    /// In master mode this may start as null and is filled by ReloadDataFromDb. In detail mode it
    /// is only ever the parent's list, because the reload returns at once.
    /// </summary>
    [Parameter] public List<OrderItemPallet> OrderItemPallets { get; set; } = null!;
	
    [Inject] private DraleLixSignalRClient DraleLixSignalRClient { get; set; } = null!;
    [Inject] private LoggedInModel LoggedInModel { get; set; } = null!;
    
    /// <summary>
    /// Set by the reference capture in BuildRenderTree when MgGridBase renders, and used by the
    /// toolbar and ReloadDataFromDb.
    /// </summary>
    private MgGridBase gridOrderItemPallet = null!;
    private string GridCss => IsMasterGrid ? string.Empty : "hide-toolbar";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MgGridBase>(0);
        builder.AddComponentParameter(1, "Data", OrderItemPallets);
        builder.AddComponentParameter(2, "IsMasterGrid", IsMasterGrid);
        builder.AddComponentParameter(3, "AutoSaveLayoutName", "GridDetailOrderItemPallets");
        builder.AddComponentParameter(4, "PageSize", IsMasterGrid ? 15 : 50);
        builder.AddComponentParameter(5, "ShowFilterRow", IsMasterGrid);
        builder.AddComponentParameter(6, "ShowGroupPanel", IsMasterGrid);
        builder.AddComponentParameter(7, "AutoExpandAllGroupRows", false);
        builder.AddComponentParameter(8, "CssClass", GridCss);
        builder.AddComponentParameter(9, "ColumnResizeMode", GridColumnResizeMode.NextColumn);
        builder.AddComponentParameter(10, "FilterMenuButtonDisplayMode", IsMasterGrid ? GridFilterMenuButtonDisplayMode.Never : GridFilterMenuButtonDisplayMode.Always);
        builder.AddAttribute(11, "Columns", (RenderFragment)BuildColumns);
        // The toolbar context is ignored; the same BuildToolbar fragment is returned for every
        // context.
        builder.AddAttribute(12, "ToolbarTemplate", (RenderFragment<GridToolbarTemplateContext>)(context => BuildToolbar));
        builder.AddAttribute(13, "GroupSummary", (RenderFragment)BuildGroupSummary);
        builder.AddComponentReferenceCapture(14, component => gridOrderItemPallet = (MgGridBase)component);
        builder.CloseComponent();
    }

    private void BuildColumns(RenderTreeBuilder builder)
    {
        AddDataColumn(builder, 0, "Id", width: "125");
        AddDataColumn(builder, 1, "OrderItemId", caption: "oiId", width: "125");
        AddDataColumn(builder, 2, "OrderItemDto.OrderId", caption: "oId", width: "125");
        // ProductId and ProductName start hidden and get a Name so ReloadDataFromDb can find them
        // and show them once any pallet carries product data.
        AddDataColumn(builder, 3, "OrderItemDto.ProductId", caption: "pId", width: "125", name: "ProductId", visible: false);
        AddDataColumn(builder, 4, "OrderItemDto.ProductDto.Name", caption: "ProductName", name: "ProductName", visible: false);

        AddDataColumn(builder, 5, "PalletWeight");
        AddDataColumn(builder, 6, "TareWeight");

        AddDataColumn(builder, 7, "TrayQuantity");
        AddDataColumn(builder, 8, "GrossWeight");
        AddDataColumn(builder, 9, "NetWeight");
        AddDataColumn(builder, 10, "AverageWeight", caption: "AvgWeight", readOnly: true);

        AddDataColumn(builder, 11, "IsMeasured", readOnly: true);
        AddDataColumn(builder, 12, "IsAudited", readOnly: true);

        builder.OpenComponent<MgGridDataColumn>(13);
        builder.AddComponentParameter(14, "FieldName", "ModifierId");
        builder.AddComponentParameter(15, "ReadOnly", true);
        builder.AddComponentParameter(16, "UrlLink", DraleLixConstClient.BaseUrl + "/Admin/Customer/Edit/{ModifierId}");
        builder.CloseComponent();

        AddDataColumn(builder, 17, "Modified", readOnly: true, displayFormat: "yyyy.MM.dd hh:mm");

        builder.OpenComponent<DxGridCommandColumn>(18);
        // The command column appears only in detail mode, the opposite of the toolbar.
        builder.AddComponentParameter(19, "Visible", !IsMasterGrid);
        builder.AddComponentParameter(20, "Width", "120");
        builder.CloseComponent();
    }

    private static void AddDataColumn(RenderTreeBuilder builder, int sequence, string fieldName, string? caption = null, string? width = null, bool? readOnly = null, string? name = null, bool? visible = null, string? displayFormat = null)
    {
        // The region gives each column its own sequence space, so inner numbers 0 to 7 repeat
        // safely across calls. Skipped optional parameters leave gaps without shifting the other
        // numbers.
        builder.OpenRegion(sequence);
        builder.OpenComponent<DxGridDataColumn>(0);
        if (name != null) builder.AddComponentParameter(1, "Name", name);
        builder.AddComponentParameter(2, "FieldName", fieldName);
        if (caption != null) builder.AddComponentParameter(3, "Caption", caption);
        if (width != null) builder.AddComponentParameter(4, "Width", width);
        if (readOnly.HasValue) builder.AddComponentParameter(5, "ReadOnly", readOnly.Value);
        if (visible.HasValue) builder.AddComponentParameter(6, "Visible", visible.Value);
        if (displayFormat != null) builder.AddComponentParameter(7, "DisplayFormat", displayFormat);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void BuildToolbar(RenderTreeBuilder builder)
    {
        // Detail mode renders no toolbar at all, so it has no reload button.
        if (!IsMasterGrid) return;

        builder.OpenComponent<MgGridToolbarTemplate>(0);
        builder.AddComponentParameter(1, "Grid", gridOrderItemPallet);
        // The toolbar button always forces a refetch, even when the list already has rows.
        builder.AddComponentParameter(2, "OnReloadDataClick", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, () => ReloadDataFromDb(true)));
        builder.CloseComponent();
    }

    private static void BuildGroupSummary(RenderTreeBuilder builder)
    {
        // Each group sums trays and net weight, shown under the column of the same field.
        AddSumItem(builder, 0, "TrayQuantity");
        AddSumItem(builder, 1, "NetWeight");
    }

    private static void AddSumItem(RenderTreeBuilder builder, int sequence, string fieldName)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<DxGridSummaryItem>(0);
        builder.AddComponentParameter(1, "SummaryType", GridSummaryItemType.Sum);
        builder.AddComponentParameter(2, "FieldName", fieldName);
        builder.AddComponentParameter(3, "FooterColumnName", fieldName);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    protected override async Task OnInitializedAsync()
    {
        await ReloadDataFromDb();
    }
    
    public async Task ReloadDataFromDb(bool forceReload = false)
    {
        // Detail grids never fetch; they keep whatever list the parent supplied.
        if (!IsMasterGrid) return;
        
        LoadingPanelVisibility.Visible = true;
        // The semaphore is shared per OrderItemPallet type, so concurrent loads of pallets run one
        // at a time.
        using (await ObjectLock.GetSemaphore<OrderItemPallet>().UseWaitAsync())
        {
            // There are three cases. A null list is replaced by the fetched list, or by an empty
            // one if the call returns null. An empty or forced list is cleared and refilled in
            // place, keeping the same instance the grid is bound to. A list with, say, 3 rows and
            // no force is kept unchanged.
            if (OrderItemPallets == null)
            {
                OrderItemPallets = (await DraleLixSignalRClient.GetAllOrderItemPallets()) ?? [];
            }
            else if (OrderItemPallets.Count == 0 || forceReload)
            {
                OrderItemPallets.Clear();
                OrderItemPallets.AddRange((await DraleLixSignalRClient.GetAllOrderItemPallets()) ?? []);
            }
        }

        // Runs after the lock is released. Having product data on one pallet is enough to show
        // both product columns.
        if (OrderItemPallets != null && OrderItemPallets.Any(oip => oip.OrderItemDto?.ProductDto != null))
        {
            // BeginUpdate and EndUpdate batch the two visibility changes into a single grid
            // update.
            gridOrderItemPallet.BeginUpdate();
            gridOrderItemPallet.GetColumns().FirstOrDefault(x => x.Name == "ProductId")!.Visible = true;
            gridOrderItemPallet.GetColumns().FirstOrDefault(x => x.Name == "ProductName")!.Visible = true;
            gridOrderItemPallet.EndUpdate();
        }

        // Only a forced reload asks the grid to re-read its data; the first load relies on normal
        // rendering.
        if (forceReload) gridOrderItemPallet?.Reload();

        LoadingPanelVisibility.Visible = false;
    }

    /// <summary>
    /// Adds nothing beyond the base behaviour.
    /// </summary>
    protected override Task OnAfterRenderAsync(bool firstRender)
    {
        return base.OnAfterRenderAsync(firstRender);
    }
}
