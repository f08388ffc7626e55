/*
 * A Blazor component, built by hand in BuildRenderTree, lets the user pick a stock taking and one
 * of its items, then record pallet measurements for that item. It also offers buttons to start a
 * new stock taking or close the selected one. Data comes from the DraleLix SignalR client:
 * initialization loads the stock takings, and every change of stock taking goes through
 * StockTakingComboValueChanged, which fetches, prepares and selects the items. The render methods
 * read four pieces of shared state (_stockTakings, SelectedStockTaking, _stockTakingItems and
 * SelectedStockTakingItem), and the handlers replace them. PalletItemComponent edits pallets, and
 * its save callback folds each saved pallet back into the selected item and recomputes the item's
 * totals.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using DevExpress.Blazor;
using DraleLix.Common.Dtos;
using DraleLix.Common.Entities;
using SyvaTra.Shared.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using TaldeLix.Core.Extensions;
using DraleLix.Common.Models;

namespace SyvaTra.Shared.Components.StockTakings;

public class StockTakingTemplate : ComponentBase
{
    [Inject] public required Databases.DatabaseClient Database { get; set; }

    [Inject] public required LoggedInModel LoggedInModel { get; set; }
    [Inject] public required IDialogService DialogService { get; set; }
    [Inject] public required Services.SignalRs.DraleLixSignalRClient DraleLixSignalRClient { get; set; }

    private List<StockTaking> _stockTakings { get; set; } = new();
    private List<StockTakingItem> _stockTakingItems { get; set; } = new();
    private List<StockTakingItemPallet> _stockTakingItemPallets { get; set; } = new();
    /// <summary>
    /// Shared guard for both the new and close buttons. It is set while either request runs so
    /// neither button can be clicked twice, and it is cleared in a finally block.
    /// </summary>
    private bool _btnDisabled = false;

    /// <summary>
    /// Despite the null-forgiving initialiser, this is null whenever the list is empty or a lookup
    /// by Id finds nothing. The render code therefore reads it through ?. checks.
    /// </summary>
    private StockTaking SelectedStockTaking { get; set; } = null!;
    private StockTakingItem SelectedStockTakingItem { get; set; } = null!;

    private bool LoadingPanelVisible = false;
    /// <summary>
    /// Captured by the render tree and used after a pallet save to move focus back to the item
    /// picker.
    /// </summary>
    private DxComboBox<StockTakingItem, StockTakingItem> cbStockTakingItems = null!;
    private DxComboBox<StockTaking, StockTaking> cbStockTakings = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Every sequence number below is a literal that increases within its own builder. Each
        // nested RenderFragment starts its own numbering at 0, which is why values repeat across
        // fragments.
        builder.OpenComponent<DxLoadingPanel>(0);
        builder.AddAttribute(1, "IsContentBlocked", true);
        builder.AddAttribute(2, "ApplyBackgroundShading", true);
        builder.AddAttribute(3, "IndicatorAreaVisible", true);
        builder.AddAttribute(4, "IsContentVisible", true);
        builder.AddAttribute(5, "IndicatorAnimationType", WaitIndicatorAnimationType.Spin);
        builder.AddAttribute(6, "Text", "Adatok szinkronizálása folyamatban...");
        builder.AddAttribute(7, "Visible", LoadingPanelVisible);
        // Writes back the panel's own visibility changes, so the field and the component stay in
        // step between renders.
        builder.AddAttribute(8, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool value) => LoadingPanelVisible = value));
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(contentBuilder =>
        {
            RenderHeaderLayout(contentBuilder);
            RenderSelectedItem(contentBuilder);
        }));
        builder.CloseComponent();
    }

    private void RenderHeaderLayout(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxFormLayout>(0);
        builder.AddAttribute(1, "CaptionPosition", CaptionPosition.Vertical);
        builder.AddAttribute(2, "CssClass", "w-100");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(layoutBuilder =>
        {
            layoutBuilder.OpenComponent<DxFormLayoutItem>(0);
            layoutBuilder.AddAttribute(1, "Caption", "Termék:");
            layoutBuilder.AddAttribute(2, "ColSpanMd", 2);
            layoutBuilder.AddAttribute(3, "ChildContent", (RenderFragment<object>)(context => itemBuilder =>
            {
                itemBuilder.OpenComponent<DxComboBox<StockTaking, StockTaking>>(0);
                itemBuilder.AddAttribute(1, "Data", _stockTakings);
                // The stock taking picker shows each entry by its start date and time.
                itemBuilder.AddAttribute(2, "TextFieldName", "StartDateTime");
                itemBuilder.AddAttribute(3, "CssClass", "cw-480");
                itemBuilder.AddAttribute(4, "DropDownBodyCssClass", "dd-body-class");
                itemBuilder.AddAttribute(5, "InputId", "cbProduct");
                itemBuilder.AddAttribute(6, "Value", SelectedStockTaking);
                // Selecting a stock taking does more than store the value: the handler fetches
                // that stock taking's items and resets the item selection.
                itemBuilder.AddAttribute(7, "ValueChanged", EventCallback.Factory.Create<StockTaking>(this, (StockTaking stockTaking) => StockTakingComboValueChanged(stockTaking)));
                itemBuilder.AddComponentReferenceCapture(8, component => cbStockTakings = (DxComboBox<StockTaking, StockTaking>)component);
                itemBuilder.CloseComponent();
            }));
            layoutBuilder.CloseComponent();

            layoutBuilder.OpenComponent<DxFormLayoutItem>(4);
            layoutBuilder.AddAttribute(5, "ColSpanMd", 4);
            layoutBuilder.AddAttribute(6, "ChildContent", (RenderFragment<object>)(context => itemBuilder =>
            {
                itemBuilder.OpenComponent<DxComboBox<StockTakingItem, StockTakingItem>>(0);
                itemBuilder.AddAttribute(1, "Data", _stockTakingItems);
                itemBuilder.AddAttribute(2, "TextFieldName", "DisplayText");
                itemBuilder.AddAttribute(3, "CssClass", "cw-480");
                itemBuilder.AddAttribute(4, "DropDownBodyCssClass", "dd-body-class");
                itemBuilder.AddAttribute(5, "InputId", "cbProduct2");
                itemBuilder.AddAttribute(6, "SearchMode", ListSearchMode.AutoSearch);
                itemBuilder.AddAttribute(7, "SearchFilterCondition", ListSearchFilterCondition.Contains);
                itemBuilder.AddAttribute(8, "SearchTextParseMode", ListSearchTextParseMode.Default);
                itemBuilder.AddAttribute(9, "ClearButtonDisplayMode", DataEditorClearButtonDisplayMode.Auto);
                itemBuilder.AddAttribute(10, "DropDownTriggerMode", DropDownTriggerMode.Focus);
                itemBuilder.AddAttribute(11, "Value", SelectedStockTakingItem);
                itemBuilder.AddAttribute(12, "ValueChanged", EventCallback.Factory.Create<StockTakingItem>(this, (StockTakingItem value) => SelectedStockTakingItem = value));
                // ValueExpression completes the two-way binding. When the item changes, the
                // callback re-renders and RenderSelectedItem draws the newly chosen item.
                itemBuilder.AddAttribute(13, "ValueExpression", (Expression<Func<StockTakingItem>>)(() => SelectedStockTakingItem));
                itemBuilder.AddComponentReferenceCapture(14, component => cbStockTakingItems = (DxComboBox<StockTakingItem, StockTakingItem>)component);
                itemBuilder.CloseComponent();
            }));
            layoutBuilder.CloseComponent();

            layoutBuilder.OpenComponent<DxFormLayoutItem>(7);
            layoutBuilder.AddAttribute(8, "ColSpanMd", 1);
            layoutBuilder.AddAttribute(9, "ChildContent", (RenderFragment<object>)(context => itemBuilder =>
            {
                itemBuilder.OpenComponent<DxButton>(0);
                itemBuilder.AddAttribute(1, "Text", "Új");
                // The new button is enabled only when every loaded stock taking is closed. For an
                // empty list, All returns true, so a first stock taking can be created. One open
                // stock taking disables it.
                itemBuilder.AddAttribute(2, "Enabled", !_btnDisabled && _stockTakings.All(x => x.IsClosed));
                itemBuilder.AddAttribute(3, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, NewStockTakingClick));
                itemBuilder.CloseComponent();
            }));
            layoutBuilder.CloseComponent();

            layoutBuilder.OpenComponent<DxFormLayoutItem>(10);
            layoutBuilder.AddAttribute(11, "ColSpanMd", 1);
            layoutBuilder.AddAttribute(12, "ChildContent", (RenderFragment<object>)(context => itemBuilder =>
            {
                itemBuilder.OpenComponent<DxButton>(0);
                itemBuilder.AddAttribute(1, "Text", "Lezárás");
                // Enabled only for a selected, still-open stock taking that reports
                // IsReadyForClose. A null selection makes both tests false, so the button is
                // disabled.
                itemBuilder.AddAttribute(2, "Enabled", !_btnDisabled && SelectedStockTaking?.IsClosed == false && (SelectedStockTaking?.IsReadyForClose() ?? false));
                // The lambda reads SelectedStockTaking at click time, not at render time. The
                // enabled check above keeps it non-null when clicked.
                itemBuilder.AddAttribute(3, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => StockTakingCloseClick(SelectedStockTaking.Id)));
                itemBuilder.CloseComponent();
            }));
            layoutBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderSelectedItem(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "margin-top: 50px;");

        // Nothing but the outer div is drawn until an item with a positive ProductId is selected.
        if (SelectedStockTakingItem != null && SelectedStockTakingItem.ProductId > 0)
        {
            // The item counts as measured only if its own flag is set and every pallet passes
            // IsMeasuredAndValid. A pallet list with no entries passes the All test, so only the
            // flag decides. The same rule sets IsMeasured after a save.
            var isItemMeasured = SelectedStockTakingItem.IsMeasured && SelectedStockTakingItem.StockTakingItemPallets.All(x => x.IsMeasuredAndValid(SelectedStockTakingItem.IsMeasurable));

            builder.OpenElement(2, "h3");
            builder.AddAttribute(3, "style", "margin-bottom: 30px;");
            builder.AddAttribute(4, "class", isItemMeasured ? "text-success" : "");
            builder.AddContent(5, "#");
            builder.AddContent(6, SelectedStockTakingItem.ProductId);
            builder.AddContent(7, ". ");
            builder.AddContent(8, SelectedStockTakingItem.Product.Name);
            builder.CloseElement();

            builder.OpenElement(9, "div");
            builder.OpenElement(10, "span");
            // The expected tray count is shown as the total followed by its two parts, the
            // original stock and the in-process orders.
            builder.AddContent(11, $"Várható rekesz: {SelectedStockTakingItem.TotalOriginalQuantity} ({SelectedStockTakingItem.OriginalStockQuantity} + {SelectedStockTakingItem.InProcessOrdersQuantity}), Várható net.súly: {SelectedStockTakingItem.OriginalNetWeight} kg.");
            builder.CloseElement();

            // Invalid items get an error line and a refresh button that re-fetches only this item
            // from the server.
            if (SelectedStockTakingItem.IsInvalid)
            {
                builder.AddMarkupContent(12, "<div class=\"text-danger\" style=\"margin-top: 15px\">A várható mennyiség nem lehet negatív! A hibás adatok javítása után nyomja meg a \"Frissítés\" gombot.</div>");
                builder.OpenComponent<DxButton>(13);
                builder.AddAttribute(14, "Text", "Frissítés");
                builder.AddAttribute(15, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => RefreshErrorItemClick(SelectedStockTakingItem)));
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.OpenComponent<DxFormLayout>(16);
            builder.AddAttribute(17, "Data", (object)SelectedStockTakingItem);
            builder.AddAttribute(18, "CaptionPosition", CaptionPosition.Vertical);
            builder.AddAttribute(19, "CssClass", "w-100");
            // The form is editable only while the selected stock taking exists and is open. A null
            // selection gives null == false, which is false, so the form is disabled.
            builder.AddAttribute(20, "Enabled", SelectedStockTaking?.IsClosed == false);
            builder.AddAttribute(21, "ChildContent", (RenderFragment)(layoutBuilder =>
            {
                layoutBuilder.OpenComponent<DxFormLayoutItem>(0);
                layoutBuilder.AddAttribute(1, "ColSpanMd", 12);
                layoutBuilder.AddAttribute(2, "ChildContent", (RenderFragment<object>)(context => itemBuilder =>
                {
                    // The count expression yields 0 when the item or its pallet list is null, so
                    // the loop then renders nothing.
                    for (var index = 0; index < (SelectedStockTakingItem?.StockTakingItemPallets?.Count ?? 0); index++)
                    {
                        var stockTakingItemPallet = SelectedStockTakingItem!.StockTakingItemPallets[index];

                        // The same sequence numbers are reused on each loop pass, as Blazor
                        // expects. Without a key, pallet components are matched to pallets by
                        // position between renders.
                        itemBuilder.OpenComponent<PalletItemComponent<StockTakingItemPallet>>(0);
                        itemBuilder.AddAttribute(1, "IsMeasurable", SelectedStockTakingItem.IsMeasurable);
                        itemBuilder.AddAttribute(2, "MeasuringIndex", index + 1);
                        itemBuilder.AddAttribute(3, "Editable", SelectedStockTaking?.IsClosed == false);
                        itemBuilder.AddAttribute(4, "PalletItem", stockTakingItemPallet);
                        itemBuilder.AddAttribute(5, "ProductId", SelectedStockTakingItem.Product.Id);
                        itemBuilder.AddAttribute(6, "AddOrUpdateSignalRTag", (int?)179);
                        itemBuilder.AddAttribute(7, "OnPalletItemSaved", new Func<StockTakingItemPallet, Task>(pallet => OnStockTakingItemPalletSaved(pallet)));
                        // SelectedStockTakingItem is read when the callback fires, so the handler
                        // gets the item selected at that moment.
                        itemBuilder.AddAttribute(8, "OnPalletItemValueChanged", new Func<StockTakingItemPallet, Task>(pallet => OnStockTakingItemPalletValueChanged(pallet, SelectedStockTakingItem)));
                        itemBuilder.CloseComponent();
                    }
                }));
                layoutBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // Blazor renders once when this first yields, so the loading panel set inside
        // ReloadDataFromDb is visible while the fetch runs.
        await ReloadDataFromDb(false);
    }

    public async Task ReloadDataFromDb(bool forceReload)
    {
        LoadingPanelVisible = true;

        var stockTakings = await DraleLixSignalRClient.GetStockTakings(false);
        // A null result from the client becomes an empty list, so later code never sees a null
        // list.
        _stockTakings = stockTakings ?? [];

        // The first stock taking is selected, or null when there are none. That call also loads
        // and prepares its items.
        await StockTakingComboValueChanged(_stockTakings.FirstOrDefault());

        // The handler above has already re-rendered. The render that Blazor runs after
        // initialization finishes picks up this false value.
        LoadingPanelVisible = false;
    }

    private async Task RefreshErrorItemClick(StockTakingItem errorTakingItem)
    {
        // The server refreshes a single item by Id. A null reply means the refresh failed, and the
        // current data stays as it is.
        var refStockTakingItem = await DraleLixSignalRClient.RefreshStockTakingItem(errorTakingItem.Id);

        if (refStockTakingItem == null)
        {
            await DialogService.ShowMessageBoxAsync("Hiba", "Adatok frissése sikertelen volt!", MessageBoxRenderStyle.Danger);
            return;
        }

        // The whole item list of the selected stock taking is reloaded instead of inserting the
        // returned object. The returned item supplies only its Id, to reselect it, and its
        // IsInvalid flag.
        await StockTakingComboValueChanged(SelectedStockTaking, refStockTakingItem.Id);

        if (refStockTakingItem.IsInvalid)
        {
            await DialogService.ShowMessageBoxAsync("Figyelem", "A termék továbbra is hibás!", MessageBoxRenderStyle.Warning);
        }
    }

    private async Task NewStockTakingClick()
    {
        _btnDisabled = true;

        try
        {
            LoadingPanelVisible = true;

            // The creator is the logged-in customer's Id, and the start time is the client's local
            // time.
            var newStockTaking = new StockTaking { StartDateTime = DateTime.Now, Creator = LoggedInModel.CustomerDto.Id };
            var resultStockTakings = await DraleLixSignalRClient.AddStockTaking(newStockTaking);

            if (resultStockTakings == null)
            {
                await DialogService.ShowMessageBoxAsync("Hiba", "Új leltár létrehozása sikertelen volt!", MessageBoxRenderStyle.Danger);
                // Returning here still runs the finally block, which clears both flags. The
                // explicit re-render below is skipped, but the EventCallback re-renders the
                // component once the handler completes.
                return;
            }

            // Selection afterwards relies on UpdateCollection leaving an entry with the returned
            // Id in the list. If none is found, FirstOrDefault yields null and the selection is
            // cleared.
            _stockTakings.UpdateCollection(resultStockTakings, false);

            await StockTakingComboValueChanged(_stockTakings.FirstOrDefault(x => x.Id == resultStockTakings.Id));
        }
        finally
        {
            _btnDisabled = false;
            LoadingPanelVisible = false;
        }

        await InvokeAsync(StateHasChanged);
    }

    private async Task StockTakingCloseClick(int stockTakingId)
    {
        _btnDisabled = true;

        try
        {
            LoadingPanelVisible = true;

            var resultStockTaking = await DraleLixSignalRClient.CloseStockTaking(stockTakingId);

            if (resultStockTaking == null)
            {
                await DialogService.ShowMessageBoxAsync("Hiba", "A leltár lezárása sikertelen volt, ellenőrizze a leltár adatait!", MessageBoxRenderStyle.Danger);
                return;
            }

            // The closed stock taking goes through the same update-then-lookup-by-Id path as a
            // newly created one, so the picker shows the server's version.
            _stockTakings.UpdateCollection(resultStockTaking, false);

            await StockTakingComboValueChanged(_stockTakings.FirstOrDefault(x => x.Id == resultStockTaking.Id));
        }
        finally
        {
            _btnDisabled = false;
            LoadingPanelVisible = false;
        }

        await InvokeAsync(StateHasChanged);
    }

    private async Task StockTakingComboValueChanged(StockTaking? newValue, int? selectedStockTakingItemId = null)
    {
        // The reference is stored before the items are fetched, so the items are attached to the
        // very object held in the list.
        SelectedStockTaking = newValue!;

        if (SelectedStockTaking != null)
        {
            var stockTakingItemResult = await DraleLixSignalRClient.GetStockTakingItemsByStockTakingId(SelectedStockTaking.Id);
            // A null reply is stored as is; PrepareStockTakingItems then yields an empty item
            // list.
            SelectedStockTaking.StockTakingItems = stockTakingItemResult!;
        }
        PrepareStockTakingItems(SelectedStockTaking!);

        // With no Id, the first prepared item is selected, which is the first invalid one if any
        // exist. With an Id that is not found, the selection becomes null.
        SelectedStockTakingItem = selectedStockTakingItemId == null
            ? _stockTakingItems.FirstOrDefault()!
            : _stockTakingItems.FirstOrDefault(x => x.Id == selectedStockTakingItemId)!;

        await InvokeAsync(StateHasChanged);
    }
    /// <summary>
    /// Builds _stockTakingItems from the stock taking's items and makes sure each item and pallet
    /// has a pallet list and back-references. The render code and the measurement checks need both.
    /// </summary>
    private void PrepareStockTakingItems(StockTaking stockTaking)
    {
        // Descending order on bools puts true first. For example, an invalid item X, a required
        // item Y and plain items named B and A come out as X, Y, A, B. A null stock taking or item
        // list gives an empty list.
        _stockTakingItems = stockTaking?.StockTakingItems?
            .OrderByDescending(x => x.IsInvalid)
            .ThenByDescending(x => x.IsRequiredForMeasuring)
            .ThenBy(x => x.Product?.Name)
            .ToList() ?? new();


        foreach (var stockTakingItem in _stockTakingItems)
        {
            stockTakingItem.StockTakingItemPallets ??= [];
            // Every item gets a back-reference to the stock taking it was loaded for.
            stockTakingItem.StockTaking = stockTaking;

            // Ha nincs mérve, létrehozunk egy üres raklapot
            if (!stockTakingItem.IsInvalid && stockTakingItem.StockTakingItemPallets.Count == 0)
            {
                stockTakingItem.StockTakingItemPallets.Add(Services.MeasurementService.CreateNewStockTakingItemPallet(stockTakingItem, LoggedInModel.CustomerDto));
            }
            else
            {
                // Existing pallets get their back-reference to the item. Invalid items with no
                // pallets keep an empty list, so no pallet editors are drawn for them.
                foreach (var stockTakingItemPallet in stockTakingItem.StockTakingItemPallets)
                {
                    stockTakingItemPallet.StockTakingItem = stockTakingItem;
                }
            }
        }
    }

    /// <summary>
    /// Re-renders only, so the header colour and the close button follow a pallet edit before it is
    /// saved.
    /// </summary>
    private async Task OnStockTakingItemPalletValueChanged(StockTakingItemPallet stockTakingItemPallet, StockTakingItem stockTakingItem)
    {
        await InvokeAsync(StateHasChanged);
    }

    private async Task OnStockTakingItemPalletSaved(StockTakingItemPallet? responseStockTakingItemPallet)
    {
        if (responseStockTakingItemPallet != null)
        {
            // The saved pallet is linked to the item being edited before it enters that item's
            // list.
            responseStockTakingItemPallet.StockTakingItem = SelectedStockTakingItem;

            // The returned pallet replaces the entry already in the list; the totals and IsMeasured
            // are recomputed only after that, so they see the saved values.
            SelectedStockTakingItem.StockTakingItemPallets.UpdateCollection(responseStockTakingItemPallet, false);

            // The item totals are summed over every pallet of the item.
            SelectedStockTakingItem.MeasuredStockQuantity = SelectedStockTakingItem.StockTakingItemPallets.Sum(sip => sip.TrayQuantity);

            if (SelectedStockTakingItem.IsMeasurable)
            {
                // Net weight is only summed for measurable items; for the others the tray quantity
                // is the only measured value.
                SelectedStockTakingItem.MeasuredNetWeight = SelectedStockTakingItem.StockTakingItemPallets.Sum(sip => sip.NetWeight);
            }

            SelectedStockTakingItem.IsMeasured = SelectedStockTakingItem.StockTakingItemPallets.All(sip => sip.IsMeasuredAndValid(SelectedStockTakingItem.IsMeasurable));
        }
        else
        {
            // On a failed save, the item's totals and flags are left unchanged.
            await DialogService.ShowMessageBoxAsync("Hiba", "Adatok mentése sikertelen volt, ellenőrizze a mérés adatait!", MessageBoxRenderStyle.Danger);
        }

        await InvokeAsync(StateHasChanged);
        // Focus goes back to the item picker after each save, successful or not. That picker opens
        // its drop-down on focus.
        await cbStockTakingItems.FocusAsync();
    }
}
