/*
 * Renders a shipping-item grid, built in code with a RenderTreeBuilder, that works either as a
 * top-level master grid (no ParentDataItem) or nested inside a parent row. Product and
 * shipping-document lookup lists are loaded in OnInitializedAsync and by the toolbar reload button
 * through ReloadDataFromDb. When forced, that method also refreshes the grid's own data source.
 * Rendering sets up the columns, a pallet detail row, a toolbar shown only for the master grid and
 * three sum group summaries. It also captures references to the grid and toolbar so later calls
 * can reach them. Cell colouring compares measured figures with document figures, and a focus
 * change saves a pending edit and toggles the toolbar's delete button.
 */
using TaldeLix.Blazor.Components.Components.Grids;
using TaldeLix.Core.Helpers;
using TaldeLix.Core.Interfaces;
using TaldeLix.Core.Loggers;
using TaldeLix.Services.SignalRs;
using TaldeLix.Utils.Extensions;
using DevExpress.Blazor;
using DraleLix.Common.Dtos;
using DraleLix.Common.Entities;
using DraleLix.Common.Enums;
using SyvaTra.Shared.Components.Grids.ShippingItems;
using SyvaTra.Shared.Databases;
using SyvaTra.Shared.Services.Loggers;
using SyvaTra.Shared.Services.SignalRs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SyvaTra.Shared.Components;

public class GridShippingItemTemplate : ComponentBase
{
    /// <summary>
    /// Set by the reference capture in the toolbar template. In a nested grid that template renders
    /// nothing, so this stays null and every use must null-check it.
    /// </summary>
    private MgGridToolbarTemplate toolbar = null!;

    [Inject] public required DatabaseClient Database { get; set; }

    /// <summary>
    /// Null means this grid is the master grid. A ShippingDocument here also hides and locks the
    /// document column and seeds the document lookup list.
    /// </summary>
    [Parameter]
    public IId<int>? ParentDataItem { get; set; }

    [Parameter]
    public IEnumerable<ProductDto> ProductDtos { get; set; } = null!;

    /// <summary>
    /// Handed to the grid as its data source through a reference cast to IList, so the grid works
    /// on this same collection object.
    /// </summary>
    [Parameter]
    public AcObservableCollection<ShippingItem> ShippingItems { get; set; } = null!;

    /// <summary>
    /// Lookup list for the document combo box. When null, ReloadDataFromDb fills it: with the
    /// parent document alone in a nested grid, or from the SignalR client in the master grid.
    /// </summary>
    [Parameter]
    public AcObservableCollection<ShippingDocument> ShippingDocuments { get; set; } = null!;

    private string _localStorageKey = "GridShippingItem_";
    private string GridSearchText = "";

    private bool EditItemsEnabled { get; set; } = true;

    /// <summary>
    /// Drives several choices: the info panel and the toolbar appear only when true, while the
    /// hide-toolbar CSS class and the command column apply only when false.
    /// </summary>
    public bool IsMasterGrid => ParentDataItem == null;
    public bool ParentDataItemIsShippingDocument => ParentDataItem is ShippingDocument;

    private string GridCss => IsMasterGrid ? string.Empty : "hide-toolbar";

    const string ExportFileName = "ExportResult";

    private int FocusedRowVisibleIndex { get; set; }

    [Inject] private DraleLixSignalRClient DraleLixSignalRClient { get; set; } = null!;
    [Inject] private IEnumerable<IAcLogWriterClientBase> LogWriters { get; set; } = null!;
    /// <summary>
    /// Created in OnInitializedAsync from all injected writers, so it exists before rendering hands
    /// it to the grid.
    /// </summary>
    private LoggerClient<GridShippingItemTemplate> _logger = null!;
    /// <summary>
    /// Filled by the reference capture once the grid has rendered and null before that, which is
    /// why ReloadDataFromDb checks it before touching the grid.
    /// </summary>
    public GridShippingItemBase Grid { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are hard-coded literals, as Blazor's diffing expects. Each must stay
        // unique within its builder and unchanged between renders, so a new parameter needs a new
        // number rather than a renumbering of the others.
        builder.OpenComponent<MgGridWithInfoPanel>(0);
        builder.AddComponentParameter(1, "ShowInfoPanel", IsMasterGrid);
        builder.AddAttribute(2, "GridContent", (RenderFragment)(gridBuilder =>
        {
            gridBuilder.OpenComponent<GridShippingItemBase>(3);
            gridBuilder.AddComponentParameter(4, "ParentDataItem", ParentDataItem);
            gridBuilder.AddComponentParameter(5, "DataSource", (IList<ShippingItem>)ShippingItems);
            gridBuilder.AddComponentParameter(6, "AutoSaveLayoutName", "GridShippingItem");
            gridBuilder.AddComponentParameter(7, "SignalRClient", (AcSignalRClientBase)DraleLixSignalRClient);
            gridBuilder.AddComponentParameter(8, "Logger", (LoggerClient)_logger);
            gridBuilder.AddComponentParameter(9, "CssClass", GridCss);
            gridBuilder.AddComponentParameter(10, "ValidationEnabled", false);
            gridBuilder.AddComponentParameter(11, "CustomizeElement", (Action<GridCustomizeElementEventArgs>)Grid_CustomizeElement);
            // Created with this component as receiver, so this component re-renders after the
            // handler completes.
            gridBuilder.AddComponentParameter(12, "OnGridFocusedRowChanged",
                EventCallback.Factory.Create<GridFocusedRowChangedEventArgs>(this, Grid_FocusedRowChanged));
            gridBuilder.AddAttribute(13, "Columns", (RenderFragment)BuildColumns);
            // Each detail row casts its data item to ShippingItem and shows that item's pallets in
            // a nested pallet grid flagged as non-master.
            gridBuilder.AddAttribute(166, "DetailRowTemplate", (RenderFragment<GridDetailRowTemplateContext>)(context => detailBuilder =>
            {
                var shippingItemPallets = ((ShippingItem)context.DataItem).ShippingItemPallets;
                detailBuilder.OpenComponent<GridShippingItemPallets>(167);
                detailBuilder.AddComponentParameter(168, "ShippingItemPallets", shippingItemPallets);
                detailBuilder.AddComponentParameter(169, "IsMasterGrid", false);
                detailBuilder.CloseComponent();
            }));
            gridBuilder.AddAttribute(170, "ToolbarTemplate", (RenderFragment<GridToolbarTemplateContext>)(context => toolbarBuilder =>
            {
                // Nested grids get an empty toolbar, so no reference is captured and the toolbar
                // field remains null for them.
                if (!IsMasterGrid) return;

                toolbarBuilder.OpenComponent<MgGridToolbarTemplate>(171);
                toolbarBuilder.AddComponentParameter(172, "Grid", (IMgGridBase)Grid);
                // The reload button always calls ReloadDataFromDb with force, which refetches
                // products and documents and reloads the grid data.
                toolbarBuilder.AddComponentParameter(173, "OnReloadDataClick",
                    EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, () => ReloadDataFromDb(true)));
                toolbarBuilder.AddComponentReferenceCapture(174, value => toolbar = (MgGridToolbarTemplate)value);
                toolbarBuilder.CloseComponent();
            }));
            // Three group sums of measured quantity, gross weight and net weight, each shown under
            // the footer column named in FooterColumnName.
            gridBuilder.AddAttribute(175, "GroupSummary", (RenderFragment)(summaryBuilder =>
            {
                summaryBuilder.OpenComponent<DxGridSummaryItem>(176);
                summaryBuilder.AddComponentParameter(177, "SummaryType", GridSummaryItemType.Sum);
                summaryBuilder.AddComponentParameter(178, "FieldName", "MeasuredQuantity");
                summaryBuilder.AddComponentParameter(179, "FooterColumnName", "Quantity");
                summaryBuilder.CloseComponent();

                summaryBuilder.OpenComponent<DxGridSummaryItem>(181);
                summaryBuilder.AddComponentParameter(182, "SummaryType", GridSummaryItemType.Sum);
                summaryBuilder.AddComponentParameter(183, "FieldName", "MeasuredGrossWeight");
                summaryBuilder.AddComponentParameter(184, "FooterColumnName", "GrossWeight");
                summaryBuilder.CloseComponent();

                summaryBuilder.OpenComponent<DxGridSummaryItem>(186);
                summaryBuilder.AddComponentParameter(187, "SummaryType", GridSummaryItemType.Sum);
                summaryBuilder.AddComponentParameter(188, "FieldName", "MeasuredNetWeight");
                summaryBuilder.AddComponentParameter(189, "FooterColumnName", "NetWeight");
                summaryBuilder.CloseComponent();
            }));
            // Runs after rendering, so Grid is only usable once the first render has finished.
            gridBuilder.AddComponentReferenceCapture(190, value => Grid = (GridShippingItemBase)value);
            gridBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildColumns(RenderTreeBuilder columns)
    {
        // Sort index 0 in descending order makes rows with higher Ids come first until the user
        // sorts differently.
        columns.OpenComponent<DxGridDataColumn>(14);
        columns.AddComponentParameter(15, "FieldName", "Id");
        columns.AddComponentParameter(16, "Caption", "oiId");
        columns.AddComponentParameter(17, "Width", "125");
        columns.AddComponentParameter(18, "SortIndex", 0);
        columns.AddComponentParameter(19, "SortOrder", GridColumnSortOrder.Descending);
        columns.AddComponentParameter(20, "ReadOnly", true);
        columns.CloseComponent();

        columns.OpenComponent<DxGridDataColumn>(22);
        columns.AddComponentParameter(23, "FieldName", "ShippingDocumentId");
        columns.AddComponentParameter(24, "Caption", "ShippingDocument");
        // Inside a shipping document the document is fixed by the parent, so this column is hidden
        // and read-only. Elsewhere it is edited through a combo box over ShippingDocuments that
        // stores Id and displays PdfFileName.
        columns.AddComponentParameter(25, "Visible", !ParentDataItemIsShippingDocument);
        columns.AddComponentParameter(26, "ReadOnly", ParentDataItemIsShippingDocument);
        columns.AddAttribute(27, "EditSettings", (RenderFragment)(settings =>
        {
            settings.OpenComponent<DxComboBoxSettings>(28);
            settings.AddComponentParameter(29, "Data", (object)ShippingDocuments);
            settings.AddComponentParameter(30, "ValueFieldName", "Id");
            settings.AddComponentParameter(31, "TextFieldName", "PdfFileName");
            settings.AddComponentParameter(32, "DropDownBodyCssClass", "dd-body-class");
            // Entire mode renders the whole list at once, and AutoSearch with Contains filters to
            // items whose text contains the typed characters anywhere. Hiding the clear button
            // means the value cannot be emptied from the editor.
            settings.AddComponentParameter(33, "ListRenderMode", ListRenderMode.Entire);
            settings.AddComponentParameter(34, "SearchMode", ListSearchMode.AutoSearch);
            settings.AddComponentParameter(35, "SearchFilterCondition", ListSearchFilterCondition.Contains);
            settings.AddComponentParameter(36, "ClearButtonDisplayMode", DataEditorClearButtonDisplayMode.Never);
            // The dropdown shows Id, document number, file name and partner name side by side, so
            // documents with similar file names can be told apart.
            settings.AddAttribute(37, "Columns", (RenderFragment)(listColumns =>
            {
                listColumns.OpenComponent<DxListEditorColumn>(38);
                listColumns.AddComponentParameter(39, "FieldName", "Id");
                listColumns.CloseComponent();

                listColumns.OpenComponent<DxListEditorColumn>(41);
                listColumns.AddComponentParameter(42, "FieldName", "DocumentIdNumber");
                listColumns.CloseComponent();

                listColumns.OpenComponent<DxListEditorColumn>(44);
                listColumns.AddComponentParameter(45, "FieldName", "PdfFileName");
                listColumns.CloseComponent();

                listColumns.OpenComponent<DxListEditorColumn>(47);
                listColumns.AddComponentParameter(48, "FieldName", "Partner.Name");
                listColumns.CloseComponent();
            }));
            settings.CloseComponent();
        }));
        columns.CloseComponent();

        columns.OpenComponent<DxGridDataColumn>(50);
        // Read-only path through the item's shipping document to its partner. Like the document
        // column, it is hidden when the parent is a shipping document.
        columns.AddComponentParameter(51, "FieldName", "ShippingDocument.Partner.Name");
        columns.AddComponentParameter(52, "Caption", "Patner");
        columns.AddComponentParameter(53, "Width", "125");
        columns.AddComponentParameter(54, "ReadOnly", true);
        columns.AddComponentParameter(55, "Visible", !ParentDataItemIsShippingDocument);
        columns.CloseComponent();

        columns.OpenComponent<DxGridDataColumn>(57);
        columns.AddComponentParameter(58, "FieldName", "ProductId");
        columns.AddComponentParameter(59, "Caption", "Product");
        columns.AddAttribute(60, "EditSettings", (RenderFragment)(settings =>
        {
            settings.OpenComponent<DxComboBoxSettings>(61);
            // The product combo stores Id and displays Name. Its dropdown adds availability,
            // stock, incoming quantity, net weight and measurability, so these can be compared
            // before picking.
            settings.AddComponentParameter(62, "Data", (object)ProductDtos);
            settings.AddComponentParameter(63, "ValueFieldName", "Id");
            settings.AddComponentParameter(64, "TextFieldName", "Name");
            settings.AddComponentParameter(65, "DropDownBodyCssClass", "dd-body-class");
            settings.AddComponentParameter(66, "ListRenderMode", ListRenderMode.Entire);
            settings.AddComponentParameter(67, "SearchMode", ListSearchMode.AutoSearch);
            settings.AddComponentParameter(68, "SearchFilterCondition", ListSearchFilterCondition.Contains);
            settings.AddComponentParameter(69, "ClearButtonDisplayMode", DataEditorClearButtonDisplayMode.Never);
            settings.AddAttribute(70, "Columns", (RenderFragment)(listColumns =>
            {
                listColumns.OpenComponent<DxListEditorColumn>(71);
                listColumns.AddComponentParameter(72, "FieldName", "Id");
                listColumns.CloseComponent();

                listColumns.OpenComponent<DxListEditorColumn>(74);
                listColumns.AddComponentParameter(75, "FieldName", "Name");
                listColumns.CloseComponent();

                listColumns.OpenComponent<DxListEditorColumn>(77);
                listColumns.AddComponentParameter(78, "FieldName", "AvailableQuantity");
                listColumns.CloseComponent();

                listColumns.OpenComponent<DxListEditorColumn>(80);
                listColumns.AddComponentParameter(81, "FieldName", "StockQuantity");
                listColumns.CloseComponent();

                listColumns.OpenComponent<DxListEditorColumn>(83);
                listColumns.AddComponentParameter(84, "FieldName", "IncomingQuantity");
                listColumns.CloseComponent();

                listColumns.OpenComponent<DxListEditorColumn>(86);
                listColumns.AddComponentParameter(87, "FieldName", "NetWeight");
                listColumns.CloseComponent();

                listColumns.OpenComponent<DxListEditorColumn>(89);
                listColumns.AddComponentParameter(90, "FieldName", "IsMeasurable");
                listColumns.CloseComponent();
            }));
            settings.CloseComponent();
        }));
        columns.CloseComponent();

        columns.OpenComponent<DxGridDataColumn>(92);
        columns.AddComponentParameter(93, "FieldName", "NameOnDocument");
        columns.AddComponentParameter(94, "MinWidth", 120);
        columns.AddComponentParameter(95, "Caption", "Name(OnDoc)");
        columns.CloseComponent();

        columns.OpenComponent<DxGridDataColumn>(97);
        columns.AddComponentParameter(98, "FieldName", "Name");
        columns.AddComponentParameter(99, "MinWidth", 120);
        columns.AddComponentParameter(100, "Caption", "Name");
        columns.AddComponentParameter(101, "Visible", false);
        columns.CloseComponent();

        columns.OpenComponent<DxGridDataColumn>(103);
        columns.AddComponentParameter(104, "FieldName", "PalletsOnDocument");
        columns.AddComponentParameter(105, "Caption", "Raklap(OnDoc)");
        columns.CloseComponent();

        columns.OpenComponent<DxGridDataColumn>(107);
        columns.AddComponentParameter(108, "FieldName", "QuantityOnDocument");
        columns.AddComponentParameter(109, "Caption", "Mennyiség(OnDoc)");
        columns.CloseComponent();

        columns.OpenComponent<DxGridDataColumn>(111);
        columns.AddComponentParameter(112, "FieldName", "NetWeightOnDocument");
        columns.AddComponentParameter(113, "Caption", "Net.súly(OnDoc)");
        columns.CloseComponent();

        columns.OpenComponent<DxGridDataColumn>(115);
        columns.AddComponentParameter(116, "FieldName", "GrossWeightOnDocument");
        columns.AddComponentParameter(117, "Caption", "Br.súly(OnDoc)");
        columns.CloseComponent();

        columns.OpenComponent<DxGridDataColumn>(119);
        columns.AddComponentParameter(120, "FieldName", "MeasuringCount");
        columns.AddComponentParameter(121, "Caption", "Mérések száma");
        columns.CloseComponent();

        columns.OpenComponent<DxGridDataColumn>(123);
        columns.AddComponentParameter(124, "FieldName", "MeasuredQuantity");
        // Name is set explicitly on the three measured columns because Grid_CustomizeElement
        // identifies cells by Column.Name, and the group summaries refer to these field names.
        columns.AddComponentParameter(125, "Name", "MeasuredQuantity");
        columns.AddComponentParameter(126, "Caption", "Mért mennyiség");
        columns.AddComponentParameter(127, "ReadOnly", true);
        columns.CloseComponent();

        columns.OpenComponent<DxGridDataColumn>(129);
        columns.AddComponentParameter(130, "FieldName", "MeasuredNetWeight");
        columns.AddComponentParameter(131, "Name", "MeasuredNetWeight");
        columns.AddComponentParameter(132, "Caption", "Mért net.súly(kg)");
        columns.AddComponentParameter(133, "ReadOnly", true);
        columns.CloseComponent();

        columns.OpenComponent<DxGridDataColumn>(135);
        columns.AddComponentParameter(136, "FieldName", "MeasuredGrossWeight");
        columns.AddComponentParameter(137, "Name", "MeasuredGrossWeight");
        columns.AddComponentParameter(138, "Caption", "Mért br.súly(kg)");
        columns.AddComponentParameter(139, "ReadOnly", true);
        columns.CloseComponent();

        columns.OpenComponent<DxGridDataColumn>(141);
        columns.AddComponentParameter(142, "FieldName", "IsMeasurable");
        columns.AddComponentParameter(143, "ReadOnly", true);
        columns.CloseComponent();

        columns.OpenComponent<DxGridDataColumn>(145);
        columns.AddComponentParameter(146, "FieldName", "IsMeasured");
        columns.AddComponentParameter(147, "ReadOnly", true);
        columns.CloseComponent();

        columns.OpenComponent<DxGridDataColumn>(149);
        columns.AddComponentParameter(150, "FieldName", "UnitPriceOnDocument");
        columns.AddComponentParameter(151, "Caption", "Bekerülési ár");
        columns.CloseComponent();

        columns.OpenComponent<DxGridDataColumn>(153);
        columns.AddComponentParameter(154, "FieldName", "Created");
        columns.AddComponentParameter(155, "ReadOnly", true);
        columns.AddComponentParameter(156, "Visible", false);
        columns.CloseComponent();

        columns.OpenComponent<DxGridDataColumn>(158);
        columns.AddComponentParameter(159, "FieldName", "Modified");
        columns.AddComponentParameter(160, "ReadOnly", true);
        columns.AddComponentParameter(161, "Visible", false);
        columns.CloseComponent();

        columns.OpenComponent<DxGridCommandColumn>(163);
        // Shown only in nested grids; the master grid's edit commands come through its toolbar
        // template instead.
        columns.AddComponentParameter(164, "Visible", !IsMasterGrid);
        columns.AddComponentParameter(165, "Width", "120");
        columns.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // Must run before the first render, because BuildRenderTree passes this logger to the
        // grid.
        _logger = new LoggerClient<GridShippingItemTemplate>(LogWriters.ToArray());
        // The initial load is not forced, so only missing or empty lookups are fetched and the
        // grid data source is left alone.
        await ReloadDataFromDb();
    }

    public async Task ReloadDataFromDb(bool forceReload = false)
    {
        // Products load when the list is missing or empty, or when forced. LoadDataAsync receives
        // the negated force flag, so a forced reload passes false.
        if (ProductDtos == null || !ProductDtos.Any() || forceReload)
            ProductDtos = await Database.ProductDtoTable.LoadDataAsync(!forceReload);

        if (!IsMasterGrid)
        {
            // A nested grid under a shipping document needs only that one document for the combo
            // box, so no server call is made. Under any other parent the list stays null.
            if (ShippingDocuments == null && ParentDataItem is ShippingDocument shippingDocument)
            {
                ShippingDocuments = new AcObservableCollection<ShippingDocument>() { shippingDocument };
            }
            
            // Nested grids stop here: their rows come from the ShippingItems parameter, so neither
            // documents nor grid data are fetched.
            return;
        }
        
        // Holding the semaphore obtained for ShippingDocument serialises concurrent reloads, so
        // two calls cannot both create or replace the collection at once.
        using (await ObjectLock.GetSemaphore<ShippingDocument>().UseWaitAsync())
        {
            if (ShippingDocuments == null)
            {
                // First load: a null reply from the client becomes an empty collection instead of
                // leaving the list null.
                var shippingDocs = await DraleLixSignalRClient.GetShippingDocuments();
                ShippingDocuments = new(shippingDocs ?? []);
            }
            else if (ShippingDocuments.Count == 0 || forceReload)
            {
                // An existing collection is refilled in place with Replace rather than reassigned,
                // so whatever already holds this instance keeps it. A null reply again becomes an
                // empty list.
                var shippingDocs = await DraleLixSignalRClient.GetShippingDocuments();
                ShippingDocuments.Replace(shippingDocs ?? []);
            }
        }

        // On an early call, before the grid reference has been captured, the lookups are loaded
        // but there is no grid to refresh yet.
        if (Grid is null)
            return;
        
        // The item reload runs under the ShippingItem semaphore so it cannot overlap another
        // holder of that lock.
        using (await ObjectLock.GetSemaphore<ShippingItem>().UseWaitAsync())
        {
            if (forceReload)
            {
                await Grid.ReloadDataSourceAsync();
            }
        }
        
        // Runs after the lock is released. The cast relies on GridShippingItemBase deriving from
        // DxGrid, and Reload then redraws the grid over the refreshed source.
        if (forceReload) 
            ((DxGrid)Grid).Reload();
    }

    /// <summary>
    /// Colours only data cells of the three measured columns, and only in rows whose IsMeasured is
    /// true. A measured value below the document value turns red (text-danger) and one above it
    /// turns green (text-success).
    /// </summary>
    private static void Grid_CustomizeElement(GridCustomizeElementEventArgs e)
    {
        if (e.ElementType != GridElementType.DataCell) return;
        if (e.Column.Name != nameof(ShippingItem.MeasuredNetWeight) &&
            e.Column.Name != nameof(ShippingItem.MeasuredGrossWeight) &&
            e.Column.Name != nameof(ShippingItem.MeasuredQuantity))
            return;
        // The unboxing casts require the row value to be a bool, so a null or differently typed
        // value throws here. Rows that are not measured keep the default styling.
        var isMeasured = (bool)e.Grid.GetRowValue(e.VisibleIndex, nameof(ShippingItem.IsMeasured));
        if (!isMeasured) return;

        switch (e.Column.Name)
        {
            case nameof(ShippingItem.MeasuredNetWeight):
            case nameof(ShippingItem.MeasuredGrossWeight):
            {
                // Weight cells are coloured only for measurable rows; quantity cells skip this
                // check.
                var isMeasurable = (bool)e.Grid.GetRowValue(e.VisibleIndex, nameof(ShippingItem.IsMeasurable));
                if (!isMeasurable) return;
                var weightOnDocument = 0d;
                var measuredWeight = 0d;
            
                if (e.Column.Name == nameof(ShippingItem.MeasuredGrossWeight))
                {
                    weightOnDocument = (double)e.Grid.GetRowValue(e.VisibleIndex, nameof(ShippingItem.GrossWeightOnDocument));
                    measuredWeight = (double)e.Grid.GetRowValue(e.VisibleIndex, nameof(ShippingItem.MeasuredGrossWeight));
                }
                else
                {
                    weightOnDocument = (double)e.Grid.GetRowValue(e.VisibleIndex, nameof(ShippingItem.NetWeightOnDocument));
                    measuredWeight = (double)e.Grid.GetRowValue(e.VisibleIndex, nameof(ShippingItem.MeasuredNetWeight));
                }
                // Example: GrossWeightOnDocument 100 with measured 95 gives text-danger, and
                // measured 105 gives text-success. Equal values, or a document weight of 0, leave
                // the cell plain.
                if (weightOnDocument > 0 && weightOnDocument > measuredWeight)
                {
                    e.CssClass = "text-danger";
                    return;
                }
                if (weightOnDocument > 0 && weightOnDocument < measuredWeight) 
                    e.CssClass = "text-success";
            }
                
                break;
            case nameof(ShippingItem.MeasuredQuantity):
            {
                // Both values must unbox as int. Example: document 10 with measured 8 gives
                // text-danger, measured 12 gives text-success, and 10 against 10 stays plain.
                var quantityOnDocument = (int)e.Grid.GetRowValue(e.VisibleIndex, nameof(ShippingItem.QuantityOnDocument));
                var measuredQuantity = (int)e.Grid.GetRowValue(e.VisibleIndex, nameof(ShippingItem.MeasuredQuantity));
                
                if (quantityOnDocument > 0 && quantityOnDocument > measuredQuantity)
                {
                    e.CssClass = "text-danger";
                    return;
                }
                if (quantityOnDocument < measuredQuantity) 
                    e.CssClass = "text-success";
                
                break;
            }
        }
    }

    /// <summary>
    /// Fires when the focused row changes. It saves an open edit, updates whether delete is allowed
    /// and records the new visible index.
    /// </summary>
    private async Task Grid_FocusedRowChanged(GridFocusedRowChangedEventArgs args)
    {
        if (args.Grid.IsEditing() || args.Grid.IsEditingNewRow())
        {
            // Pending edits are saved only for items whose Id is positive. An item with Id 0, or
            // one that does not implement IId<int>, is not saved here.
            if ((args.DataItem as IId<int>)?.Id > 0)
            {                
                await args.Grid.SaveChangesAsync();
            }
        }

        if (toolbar is not null)
        {
            var shippingItem = args.DataItem as ShippingItem;
            // Delete is enabled only when the focused item's MeasuringStatus is NotStarted. A null
            // or non-ShippingItem item compares as not equal, which disables delete.
            toolbar.EnableDelete = shippingItem?.MeasuringStatus == MeasuringStatus.NotStarted;
        }

        FocusedRowVisibleIndex = args.VisibleIndex;
        EditItemsEnabled = true;
    }

    private async Task Grid_DataItemDeleting(GridDataItemDeletingEventArgs e)
    {
        
    }

    private async Task Grid_EditModelSaving(GridEditModelSavingEventArgs e)
    {
        if (!e.IsNew)
        {
            await DraleLixSignalRClient.UpdateShippingItem((ShippingItem)e.EditModel);
        }
        else
        {
            await DraleLixSignalRClient.AddShippingItem((ShippingItem)e.EditModel);
            EditItemsEnabled = true;
        }

        EditItemsEnabled = true;
    }
}
