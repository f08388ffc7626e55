/*
 * Code-behind for a Blazor page where users measure incoming shipments. It loads not-yet-measured
 * shippings through the SignalR client and keeps those on a chosen date. Users pick a shipping and
 * one of its items, then enter pallet measurements for that item. Start-up, date changes and the
 * refresh button all go through RefreshShippingsFromDb, which also rebuilds the per-shipping date
 * list used to disable and style calendar days. Selecting a shipping, from the combo box or the
 * daily-task tab, runs PrepareShippingItems before the item list is built. Pallet edits recompute
 * totals and the save-button state, and saved pallets are merged back into the selected item.
 */
using TaldeLix.Utils.Extensions;
using DevExpress.Blazor;
using DraleLix.Common;
using DraleLix.Common.Dtos;
using DraleLix.Common.Entities;
using DraleLix.Common.Enums;
using DraleLix.Common.Helpers;
using DraleLix.Common.Interfaces;
using DraleLix.Common.Models;
using SyvaTra.Shared.Models;
using SyvaTra.Shared.Services;
using SyvaTra.Shared.Services.Loggers;
using SyvaTra.Shared.Services.SignalRs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Mango.Nop.Core.Loggers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TaldeLix.Core.Extensions;
using TaldeLix.Core.Loggers;
using DevExpress.Blazor.Internal;

namespace SyvaTra.Shared.Pages;

public partial class MeasuringIn : ComponentBase
{
    [Inject] public required IEnumerable<IAcLogWriterClientBase> LogWriters { get; set; }

    #region Services

    [Inject] public required DraleLixSignalRClient DraleLixSignalRClient { get; set; }
    [Inject] public required NavigationManager NavManager { get; set; }
    [Inject] public required LoggedInModel LoggedInModel { get; set; }

    #endregion

    #region [Properties: Measuring, Shipping, Customer, Pallets]

    private ILogger _logger = null!;
    private List<Shipping>? NotMeasuredShippings { get; set; }

    private Shipping? SelectedShipping { get; set; }
    private ShippingItem? SelectedShippingItem { get; set; }

    protected bool BtnSaveEnabled { get; set; } = false;

    public bool LoadingPanelVisible { get; set; } = true;

    /// <summary>
    /// An empty filter means no status filtering at all, not "show nothing".
    /// </summary>
    IEnumerable<MeasuringStatus> _statusFilter = Array.Empty<MeasuringStatus>();

    /// <summary>
    /// Recomputed on every access. A null list gives an empty list, no filter returns the loaded
    /// list itself, and otherwise only shippings whose status from MeasurementService is in the
    /// filter are kept.
    /// </summary>
    private IReadOnlyList<Shipping> FilteredShippings => NotMeasuredShippings is not null
        ? _statusFilter.Any()
            ? NotMeasuredShippings.Where(s => _statusFilter.Contains(MeasurementService.GetShippingMeasuringStatus(s))).ToList()
            : NotMeasuredShippings
        : [];

    #endregion

    #region METHODS

    #region Life cycle methods

    protected override async Task OnInitializedAsync()
    {
        // Shown before the awaited load. RefreshShippingsFromDb hides it again once data arrives.
        LoadingPanelVisible = true;

        // The logger field is only assigned here, so LogErrorAndDisplayText depends on
        // initialization having run.
        _logger = new LoggerClient<MeasuringIn>(LogWriters.ToArray());
        _logger.Info("OnInitializedAsync");

        await RefreshShippingsFromDb(DateTime.Now);

        await base.OnInitializedAsync();
    }

    #endregion Life cycle methods

    #region Refresh

    private async Task RefreshShippingsFromDb(DateTime dateTime)
    {
        // A null reply from the server is treated as an empty list.
        var nmsList = await DraleLixSignalRClient.GetNotMeasuredShippings() ?? [];
        
        // Built from every returned shipping, not just the chosen day, so the calendar can mark
        // all days that have shipments.
        _measuringDates = nmsList
            .Select(shipping => new MeasuringDateSelectorModel(shipping.Id, dateTime: shipping.ShippingDate.Date, shipping.IsAllMeasured))
            .ToList();

        NotMeasuredShippings = nmsList
            .Where(shipping => MeasurementService.DaysEqual(shipping.ShippingDate.Date, dateTime))
            .ToList();

        // Sets the selection only, or null when the day has no shipping. The item list is rebuilt
        // by the selection-change handlers.
        SelectedShipping = NotMeasuredShippings.FirstOrDefault();

        LoadingPanelVisible = false;
    }

    /// <summary>
    /// Flattens items across all documents of the shipping, sorted by product name. Returns null
    /// when the shipping or its document list is null.
    /// </summary>
    private static List<ShippingItem>? GetShippingItemsDataSource(Shipping? shipping)
    {
        return shipping?.ShippingDocuments?.SelectMany(sd => sd.ShippingItems)
            .OrderBy(si => si.ProductName)
            .ToList();
    }

    private async Task OnMeasuringDateChanged(DateTime selectedDateTime)
    {
        await RefreshShippingsFromDb(selectedDateTime);
    }

    #endregion Refresh

    #region DateEdit

    private List<MeasuringDateSelectorModel>? _measuringDates;

    private void OnCustomDisabledMeasuringDate(CalendarCustomDisabledDateEventArgs args)
    {
        MeasurementService.OnCustomDisabledDate(args, _measuringDates);
    }

    private string GetMeasuringDateCssClassNames(DateTime date) => MeasurementService.GetShippingDateCssClassNames(date, _measuringDates);

    #endregion DateEdit

    #region ComboBox-ok

    private List<ShippingItem>? _shippingItemsDataSource;

    /// <summary>
    /// Dereferences SelectedShippingItem, so an item must be selected whenever the pallet grid asks
    /// for CSS classes.
    /// </summary>
    private string? GetShippingPalletsCssClassNames(string fieldName, ShippingItemPallet shippingItemPallet) =>
        MeasurementService.GetCustomItemPalletsCssClassNames(fieldName, shippingItemPallet, SelectedShippingItem!.IsMeasurable);

    private void OnSelectedShippingChanged(SelectedDataItemChangedEventArgs<Shipping> eventArgs)
    {
        var newShipping = eventArgs.DataItem;
        // Runs first so every item has its ShippingDocument back-reference, which
        // OnSelectedShippingItemChanged reads.
        PrepareShippingItems(newShipping);

        _shippingItemsDataSource = GetShippingItemsDataSource(newShipping);
        SelectedShippingItem = _shippingItemsDataSource?.FirstOrDefault();
    }

    private void OnSelectedShippingItemChanged(SelectedDataItemChangedEventArgs<ShippingItem> eventArgs)
    {
        // Any change of item disables saving until a pallet edit passes validation again.
        BtnSaveEnabled = false;

        var newShippingItem = eventArgs.DataItem;

        if (newShippingItem is null)
        {
            SelectedShippingItem = null;
            return;
        }

        // Measured flags are rolled up from items to their document, then from documents to the
        // shipping. A null collection counts as not measured.
        newShippingItem.ShippingDocument.IsAllMeasured = newShippingItem.ShippingDocument.ShippingItems?.All(si => si.IsMeasured) ?? false;
        SelectedShipping!.IsAllMeasured = SelectedShipping.ShippingDocuments?.All(sd => sd.IsAllMeasured) ?? false;

        // Keeps the calendar's entry for this shipping in step, so the date styling reflects the
        // new measured state.
        var shippingInList = _measuringDates?.FirstOrDefault(shipping => shipping.ShippingId == SelectedShipping!.Id);
        if (shippingInList is not null)
            shippingInList.IsMeasured = SelectedShipping!.IsAllMeasured;
    }

    private async Task RefreshSelectedShippingItemMeasuredValuesFromDb(int shippingItemId)
    {
        // Fetches the item by id, then hands it to the overload that merges it into the page
        // state.
        RefreshSelectedShippingItemMeasuredValuesFromDb(await DraleLixSignalRClient.GetShippingItemById(shippingItemId));
    }

    private void RefreshSelectedShippingItemMeasuredValuesFromDb(ShippingItem? shippingItemFromDb)
    {
        // Does nothing unless a shipping and an item with a document are selected and the server
        // returned an item.
        if (SelectedShipping is null || SelectedShippingItem?.ShippingDocument is null || shippingItemFromDb is null)
            return;

        // The fetched item replaces the old one both in its document's collection and in the combo
        // box data source.
        SelectedShippingItem.ShippingDocument.ShippingItems?.UpdateCollection(shippingItemFromDb);
        _shippingItemsDataSource?.UpdateCollection(shippingItemFromDb);

        SelectedShippingItem = shippingItemFromDb;

        StateHasChanged();
    }

    private async Task OnOrdersRefreshClick()
    {
        LoadingPanelVisible = true;
        // Reloads the day of the currently selected shipping, falling back to today when nothing
        // is selected.
        await RefreshShippingsFromDb(SelectedShipping?.ShippingDate ?? DateTime.Now);
        StateHasChanged();
    }

    #endregion ComboBox

    #region ShippingItem methods (save, totals)

    private string? _errorText;

    /// <summary>
    /// Synchronous work wrapped in a completed Task to fit the callback signature. Saving is
    /// allowed only when both the item totals and this pallet are valid.
    /// </summary>
    private Task OnShippingItemPalletValueChanged(ShippingItemPallet shippingItemPallet, ShippingItem shippingItem)
    {
        shippingItem.SetShippingItemTotalMeasuringValues();
        BtnSaveEnabled = shippingItem.IsValidMeasuringValues() && shippingItemPallet.IsValidMeasuringValues(shippingItem.IsMeasurable);
        StateHasChanged();
        return Task.CompletedTask;
    }

    private async Task OnShippingItemPalletSaved(ShippingItemPallet? responseShippingItemPallet)
    {
        // A null response means the pallet save failed.
        if (responseShippingItemPallet is not null)
        {
            responseShippingItemPallet.ShippingItem = SelectedShippingItem!;
            SelectedShippingItem!.ShippingItemPallets.UpdateCollection(responseShippingItemPallet);
            // The item counts as measured only when every one of its pallets is measured and
            // valid.
            SelectedShippingItem.IsMeasured = SelectedShippingItem.ShippingItemPallets.All(sip => sip.IsMeasuredAndValid(SelectedShippingItem.IsMeasurable));
            SelectedShippingItem.SetShippingItemTotalMeasuringValues();
        }
        else
        {
            DisplayErrorText("Sikertelen volt a raklap adatainak mentése!");
        }

        // InvokeAsync runs the re-render on the component's dispatcher after the awaited save
        // callback.
        await InvokeAsync(StateHasChanged);
    }

    private bool IsShippingitemPalletMeasuredAndValid(ShippingItemPallet shippingItemPallet) =>
        MeasurementService.IsCustomItemPalletMeasuredAndValid(shippingItemPallet, SelectedShippingItem!.IsMeasurable);

    private void LogErrorAndDisplayText(string? errorText, Exception? ex = null)
    {
        // A null message is logged as an empty string but is still shown as given.
        _logger.Error(errorText ?? "", ex);
        DisplayErrorText(errorText);
    }

    private void DisplayErrorText(string? errorText)
    {
        _errorText = errorText;
    }

    #endregion ShippingItem methods (save, totals)

    #region Tabs

    /// <summary>
    /// Defaults to DailyTasks, the zero value.
    /// </summary>
    private MeasuringTab _activeTab;

    /// <summary>
    /// Same preparation as OnSelectedShippingChanged, but it also sets the selected shipping and
    /// then switches to the measuring tab.
    /// </summary>
    private void NavigateToMeasuringTab(Shipping shipping)
    {
        SelectedShipping = shipping;
        PrepareShippingItems(shipping);

        _shippingItemsDataSource = GetShippingItemsDataSource(shipping);
        SelectedShippingItem = _shippingItemsDataSource?.FirstOrDefault();

        _activeTab = MeasuringTab.Measuring;
    }

    /// <summary>
    /// Prepares the shipping items for the DxFormLayout editors and fills up the missing pallets of each item
    /// </summary>
    private void PrepareShippingItems(Shipping shipping)
    {
        if (shipping?.ShippingDocuments is null) return;

        foreach (var shippingDocument in shipping.ShippingDocuments)
        {
            // Back-references are set on each document and item, because later handlers walk from
            // item to document to shipping.
            shippingDocument.Shipping = shipping;

            if (shippingDocument.ShippingItems is null) continue;

            foreach (var shippingItem in shippingDocument.ShippingItems)
            {
                shippingItem.ShippingDocument = shippingDocument;
                shippingItem.SetShippingItemTotalMeasuringValues();
                // A missing pallet list is created with capacity for the expected number of
                // measurements.
                shippingItem.ShippingItemPallets ??= new List<ShippingItemPallet>(shippingItem.MeasuringCount);

                // Pads the list up to MeasuringCount. For example, with a count of 3 and one
                // stored pallet, index 0 is relinked and two new pallets are added. Pallets beyond
                // the count are kept but are not relinked.
                for (var i = 0; i < shippingItem.MeasuringCount; i++)
                {
                    if (i < shippingItem.ShippingItemPallets.Count)
                        shippingItem.ShippingItemPallets[i].ShippingItem = shippingItem;
                    else
                        shippingItem.ShippingItemPallets.Add(MeasurementService.CreateNewShippingItemPallet(shippingItem, LoggedInModel.CustomerDto));
                }
            }
        }
    }

    private enum MeasuringTab
    {
        DailyTasks = 0,
        Measuring = 1
    }

    #endregion

    #endregion
}
