/*
 * Builds a shipping-item grid in code by rendering the MgGridBase component with its columns,
 * combo-box editors, a pallet detail row, a toolbar and summaries of the measured values. Data
 * comes from parameters when the parent supplies them. Otherwise OnInitializedAsync loads products
 * from Database.ProductDtoTable, and items and documents over the SignalR client. IsMasterGrid
 * switches between two layouts: the master grid shows a toolbar whose buttons act on the captured
 * Grid reference, while a nested grid hides the toolbar and shows a command column instead. Saved
 * rows go through the SignalR client and the returned item is merged back into ShippingItems.
 * FocusedRowVisibleIndex and EditItemsEnabled carry state between the focus, save and toolbar
 * handlers.
 */
using DevExpress.Blazor;
using DraleLix.Common.Dtos;
using DraleLix.Common.Entities;
using DraleLix.Common.Enums;
using DraleLix.Common.Interfaces;
using SyvaTra.Shared.Databases;
using SyvaTra.Shared.Extensions;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using TaldeLix.Core.Extensions;
using System.Threading.Tasks;
using SyvaTra.Shared.Services.SignalRs;

namespace SyvaTra.Shared.Components
{
    public class GridShippingItem : ComponentBase
    {
        [Inject]
        public required DatabaseClient Database { get; set; }
        [Inject] 
        private DraleLixSignalRClient DraleLixSignalRClient { get; set; } = null!;
        private string _localStorageKey = "GridShippingDocument_";

        [Parameter]
        public bool IsMasterGrid { get; set; } = false;

        private string GridSearchText = "";
        [Parameter]
        public IEnumerable<ProductDto> ProductDtos { get; set; } = null!;

        [Parameter]
        public List<ShippingItem> ShippingItems { get; set; } = null!;

        [Parameter]
        public IEnumerable<ShippingDocument> ShippingDocuments { get; set; } = null!;

        /// <summary>
        /// Nested grids get the "hide-toolbar" class and the master grid gets none; for example,
        /// IsMasterGrid false yields "hide-toolbar".
        /// </summary>
        private string GridCss => IsMasterGrid ? "" : "hide-toolbar";
        /// <summary>
        /// This is a visible index, so it points at the row's current position after sorting,
        /// grouping or filtering, not at its place in ShippingItems. Grid_FocusedRowChanged sets
        /// it, and the Edit and Delete toolbar handlers read it.
        /// </summary>
        private int FocusedRowVisibleIndex { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are literal constants so Blazor's diff can match each parameter
            // across renders.
            builder.OpenComponent<MgGridBase>(0);
            builder.AddComponentParameter(1, "Data", ShippingItems);
            builder.AddComponentParameter(2, "IsMasterGrid", IsMasterGrid);
            builder.AddComponentParameter(3, "CssClass", GridCss);
            builder.AddComponentParameter(4, "AutoSaveLayoutName", "GridShippingItem");
            builder.AddComponentParameter(5, "ValidationEnabled", false);
            builder.AddComponentParameter(6, "EditMode", GridEditMode.EditRow);
            // Saves from the inline edit row are routed to Grid_EditModelSaving, which decides
            // between add and update.
            builder.AddComponentParameter(7, "EditModelSaving", EventCallback.Factory.Create<GridEditModelSavingEventArgs>(this, Grid_EditModelSaving));
            builder.AddComponentParameter(8, "FocusedRowChanged", EventCallback.Factory.Create<GridFocusedRowChangedEventArgs>(this, Grid_FocusedRowChanged));
            builder.AddAttribute(9, "Columns", (RenderFragment)BuildColumns);
            builder.AddAttribute(10, "DetailRowTemplate", (RenderFragment<GridDetailRowTemplateContext>)BuildDetailRow);
            builder.AddAttribute(11, "ToolbarTemplate", (RenderFragment<GridToolbarTemplateContext>)BuildToolbar);
            builder.AddAttribute(12, "GroupSummary", (RenderFragment)BuildGroupSummary);
            // The reference is assigned only after the grid has rendered, so Grid is still null
            // during the first render and any handler that might run earlier must check it.
            builder.AddComponentReferenceCapture(13, grid => Grid = (MgGridBase)grid);
            builder.CloseComponent();
        }

        private void BuildColumns(RenderTreeBuilder builder)
        {
            AddDataColumn(builder, 0, "Id", caption: "oiId", width: "125");
            // Stores the chosen document's Id in ShippingDocumentId, displays DocumentIdNumber,
            // and lists DocumentIdNumber and Partner.Name as columns in the drop-down.
            AddDataColumn(builder, 1, "ShippingDocumentId", caption: "ShippingDocument",
                editSettings: ComboBoxSettings(ShippingDocuments, "DocumentIdNumber", "Id", "DocumentIdNumber", "Partner.Name"));
            AddDataColumn(builder, 2, "ProductId", caption: "Product",
                editSettings: ComboBoxSettings(ProductDtos, "Name", "Id", "Name", "AvailableQuantity", "StockQuantity", "IncomingQuantity", "NetWeight", "IsMeasurable"));
            AddDataColumn(builder, 3, "NameOnDocument", caption: "Name(OnDoc)", minWidth: 120);
            AddDataColumn(builder, 4, "Name", caption: "Name", minWidth: 120, visible: false);
            AddDataColumn(builder, 5, "PalletsOnDocument", caption: "Raklap(OnDoc)");
            AddDataColumn(builder, 6, "QuantityOnDocument", caption: "Mennyiség(OnDoc)");
            AddDataColumn(builder, 7, "NetWeightOnDocument", caption: "Net.súly(OnDoc)");
            AddDataColumn(builder, 8, "GrossWeightOnDocument", caption: "Br.súly(OnDoc)");
            AddDataColumn(builder, 9, "MeasuringCount", caption: "Mérések száma");
            // The measured values cannot be edited here. Three of them are summed per group by
            // BuildGroupSummary.
            AddDataColumn(builder, 10, "MeasuredQuantity", caption: "Mért mennyiség", readOnly: true);
            AddDataColumn(builder, 11, "MeasuredNetWeight", caption: "Mért net.súly(kg)", readOnly: true);
            AddDataColumn(builder, 12, "MeasuredGrossWeight", caption: "Mért br.súly(kg)", readOnly: true);
            AddDataColumn(builder, 13, "IsMeasurable", readOnly: true);
            AddDataColumn(builder, 14, "IsMeasured", readOnly: true);
            AddDataColumn(builder, 15, "Created", readOnly: true);
            AddDataColumn(builder, 16, "Modified", readOnly: true);

            // The command column is the editing entry point for nested grids only. The master grid
            // edits through its toolbar instead, so the column is hidden there.
            builder.OpenComponent<DxGridCommandColumn>(17);
            builder.AddComponentParameter(18, "Visible", !IsMasterGrid);
            builder.AddComponentParameter(19, "Width", "120");
            builder.CloseComponent();
        }

        private static void AddDataColumn(RenderTreeBuilder builder, int sequence, string fieldName, string? caption = null, string? width = null,
            int? minWidth = null, bool visible = true, bool readOnly = false, RenderFragment? editSettings = null)
        {
            // The region gives each column its own sequence scope, so the numbers 0 to 7 inside
            // can repeat for every column without clashing.
            builder.OpenRegion(sequence);
            builder.OpenComponent<DxGridDataColumn>(0);
            builder.AddComponentParameter(1, "FieldName", fieldName);
            // Optional settings are added only when supplied, so anything omitted keeps the
            // column's own default. Each setting keeps a fixed sequence number even when earlier
            // ones are skipped, which keeps diffing stable.
            if (caption is not null) builder.AddComponentParameter(2, "Caption", caption);
            if (width is not null) builder.AddComponentParameter(3, "Width", width);
            if (minWidth is not null) builder.AddComponentParameter(4, "MinWidth", minWidth.Value);
            if (!visible) builder.AddComponentParameter(5, "Visible", false);
            if (readOnly) builder.AddComponentParameter(6, "ReadOnly", true);
            if (editSettings is not null) builder.AddAttribute(7, "EditSettings", editSettings);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// The editor stores the item's Id and shows textFieldName in the input box. Each entry in
        /// columnFieldNames becomes one drop-down column, in the order given.
        /// </summary>
        private static RenderFragment ComboBoxSettings(object data, string textFieldName, params string[] columnFieldNames) => builder =>
        {
            builder.OpenComponent<DxComboBoxSettings>(0);
            builder.AddComponentParameter(1, "Data", data);
            builder.AddComponentParameter(2, "ValueFieldName", "Id");
            builder.AddComponentParameter(3, "TextFieldName", textFieldName);
            builder.AddComponentParameter(4, "DropDownBodyCssClass", "dd-body-class");
            // All list items are rendered at once. Typing then filters them to the items whose
            // text contains the input.
            builder.AddComponentParameter(5, "ListRenderMode", ListRenderMode.Entire);
            builder.AddComponentParameter(6, "SearchMode", ListSearchMode.AutoSearch);
            builder.AddComponentParameter(7, "SearchFilterCondition", ListSearchFilterCondition.Contains);
            builder.AddComponentParameter(8, "ClearButtonDisplayMode", DataEditorClearButtonDisplayMode.Auto);
            builder.AddAttribute(9, "Columns", (RenderFragment)(columns =>
            {
                foreach (var columnFieldName in columnFieldNames)
                {
                    // Every column shares sequence 10 because they come from one loop; the diff
                    // matches them by their order.
                    columns.OpenComponent<DxListEditorColumn>(10);
                    columns.AddComponentParameter(11, "FieldName", columnFieldName);
                    columns.CloseComponent();
                }
            }));
            builder.CloseComponent();
        };

        private RenderFragment BuildDetailRow(GridDetailRowTemplateContext context) => builder =>
        {
            // DataItem is the row's ShippingItem, and only that row's pallets are passed to the
            // nested pallet grid.
            var shippingItemPallets = ((ShippingItem)context.DataItem).ShippingItemPallets;

            builder.OpenComponent<GridShippingItemPallets>(0);
            builder.AddComponentParameter(1, "ShippingItemPallets", shippingItemPallets);
            builder.AddComponentParameter(2, "IsMasterGrid", false);
            builder.CloseComponent();
        };

        private RenderFragment BuildToolbar(GridToolbarTemplateContext context) => builder =>
        {
            // A nested grid renders an empty toolbar template. Together with the hide-toolbar
            // class, this leaves editing to the command column.
            if (!IsMasterGrid) return;

            builder.OpenComponent<DxToolbar>(0);
            builder.AddComponentParameter(1, "ItemRenderStyleMode", ToolbarRenderStyleMode.Plain);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildToolbarItems);
            builder.CloseComponent();
        };

        private void BuildToolbarItems(RenderTreeBuilder builder)
        {
            AddToolbarItem(builder, 0, "New", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, NewItem_Click), "grid-toolbar-new");
            // Edit and Delete follow EditItemsEnabled, so they grey out after a toolbar action has
            // started and until a save or a focus change turns them back on.
            AddToolbarItem(builder, 1, "Edit", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, EditItem_Click), "grid-toolbar-edit", enabled: EditItemsEnabled);
            AddToolbarItem(builder, 2, "Delete", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, DeleteItem_Click), "grid-toolbar-delete", enabled: EditItemsEnabled);
            AddToolbarItem(builder, 3, "Column Chooser", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, ColumnChooserItem_Click), "grid-toolbar-column-chooser", beginGroup: true);
            // Export has no click handler of its own and only opens a submenu of the four format
            // items.
            AddToolbarItem(builder, 4, "Export", null, "grid-toolbar-export", items: exportItems =>
            {
                AddToolbarItem(exportItems, 0, "To CSV", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, ExportCsvItem_Click));
                AddToolbarItem(exportItems, 1, "To XLSX", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, ExportXlsxItem_Click));
                AddToolbarItem(exportItems, 2, "To XLS", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, ExportXlsItem_Click));
                AddToolbarItem(exportItems, 3, "To PDF", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, ExportPdfItem_Click));
            });
        }

        /// <summary>
        /// The click callback is nullable so that a parent item such as Export can carry only a
        /// submenu.
        /// </summary>
        private static void AddToolbarItem(RenderTreeBuilder builder, int sequence, string text, EventCallback<ToolbarItemClickEventArgs>? click,
            string? iconCssClass = null, bool? enabled = null, bool beginGroup = false, RenderFragment? items = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<DxToolbarItem>(0);
            builder.AddComponentParameter(1, "Text", text);
            if (beginGroup) builder.AddComponentParameter(2, "BeginGroup", true);
            if (click is not null) builder.AddComponentParameter(3, "Click", click.Value);
            if (iconCssClass is not null) builder.AddComponentParameter(4, "IconCssClass", iconCssClass);
            if (enabled is not null) builder.AddComponentParameter(5, "Enabled", enabled.Value);
            if (items is not null) builder.AddAttribute(6, "Items", items);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Each sum is placed under the column it adds up, because the footer column name matches
        /// the field name.
        /// </summary>
        private static void BuildGroupSummary(RenderTreeBuilder builder)
        {
            AddSumSummary(builder, 0, "MeasuredQuantity", "MeasuredQuantity");
            AddSumSummary(builder, 1, "MeasuredGrossWeight", "MeasuredGrossWeight");
            AddSumSummary(builder, 2, "MeasuredNetWeight", "MeasuredNetWeight");
        }

        private static void AddSumSummary(RenderTreeBuilder builder, int sequence, string fieldName, string footerColumnName)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<DxGridSummaryItem>(0);
            builder.AddComponentParameter(1, "SummaryType", GridSummaryItemType.Sum);
            builder.AddComponentParameter(2, "FieldName", fieldName);
            builder.AddComponentParameter(3, "FooterColumnName", footerColumnName);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        protected override async Task OnInitializedAsync()
        {
            // Because of ??=, a load runs only when the parent did not pass that parameter. Nested
            // grids that receive data therefore do not fetch it again.
            ProductDtos ??= await Database.ProductDtoTable.LoadDataAsync(true);
            // If the client returns null, the fallback becomes an empty list. ShippingItems is
            // then never null when a save later updates it.
            ShippingItems ??= await DraleLixSignalRClient.GetShippingItems() ?? [];
            ShippingDocuments ??= await DraleLixSignalRClient.GetShippingDocuments() ?? [];
        }

        private bool EditItemsEnabled { get; set; } = true;
        private IGrid Grid { get; set; } = null!;
        /// <summary>
        /// When focus leaves a row that is being edited, its pending edits are saved first. A new
        /// row that is being inserted is not saved automatically.
        /// </summary>
        private async Task Grid_FocusedRowChanged(GridFocusedRowChangedEventArgs args)
        {
            // Grid can still be null here if focus changes before the reference capture has run.
            if (Grid is not null && Grid.IsEditing() && !Grid.IsEditingNewRow())
            {
                await Grid.SaveChangesAsync();
            }

            // Remembers the new focused row for Edit and Delete and turns those buttons back on
            // after any earlier action.
            FocusedRowVisibleIndex = args.VisibleIndex;
            EditItemsEnabled = true;
        }

        private async Task Grid_DataItemDeleting(GridDataItemDeletingEventArgs e)
        {
        }

        /// <summary>
        /// The edit model is cast to ShippingItem and sent to the server. Only a non-null result is
        /// merged into ShippingItems; when the call yields null, the local list is left as it was.
        /// </summary>
        private async Task Grid_EditModelSaving(GridEditModelSavingEventArgs e)
        {
            ShippingItem? result = null;

            // IsNew picks the call: the update method for an existing row, the add method for a
            // row started with New.
            if (!e.IsNew)
            {
                result = await DraleLixSignalRClient.UpdateShippingItem((ShippingItem)e.EditModel);
            }
            else
            {
                result = await DraleLixSignalRClient.AddShippingItem((ShippingItem)e.EditModel);

                EditItemsEnabled = true;
            }

            if (result is not null)
                ShippingItems.UpdateCollection(result);

            EditItemsEnabled = true;
        }

        private async Task NewItem_Click() 
        {
            // Edit and Delete are disabled first, so they cannot act on the focused row while the
            // new row is open.
            EditItemsEnabled = false;
            await Grid.StartEditNewRowAsync();
        }

        private async Task EditItem_Click()
        {
            EditItemsEnabled = false;
            // Opens the edit row at the position recorded by the last focus change. For example,
            // if focus was last on visible row 3, row 3 opens even if the data under it has since
            // moved.
            await Grid.StartEditRowAsync(FocusedRowVisibleIndex);
        }

        private void DeleteItem_Click()
        {
            // The buttons stay disabled after the confirmation dialog is shown and come back on
            // the next focus change or save.
            EditItemsEnabled = false;
            Grid.ShowRowDeleteConfirmation(FocusedRowVisibleIndex);
        }
        private void ColumnChooserItem_Click(ToolbarItemClickEventArgs e)
        {
            // Opens the grid's column chooser, where hidden columns such as Name can be made
            // visible.
            Grid.ShowColumnChooser();
        }

        /// <summary>
        /// All four export formats use this same base file name.
        /// </summary>
        private const string ExportFileName = "ExportResult";

        private async Task ExportXlsxItem_Click()
        {
            await Grid.ExportToXlsxAsync(ExportFileName);
        }
        private async Task ExportXlsItem_Click()
        {
            await Grid.ExportToXlsAsync(ExportFileName);
        }
        private async Task ExportCsvItem_Click()
        {
            await Grid.ExportToCsvAsync(ExportFileName);
        }
        private async Task ExportPdfItem_Click()
        {
            await Grid.ExportToPdfAsync(ExportFileName);
        }
    }
}
