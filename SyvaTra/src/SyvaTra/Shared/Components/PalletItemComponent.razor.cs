/*
 * Renders an editable DevExpress form for one pallet measurement: pallet weight, tare, tray count
 * and gross weight inputs, a read-only net weight, a save button and, for revisors on order-item
 * pallets, an approve button. Each field edit goes through OnItemUpdating, which rounds and clamps
 * the value, clears IsMeasured and recomputes BtnSaveEnabled. OnParametersSet recomputes that flag
 * only when a different pallet instance arrives. Saving and approving both post the pallet through
 * the SignalR client using AddOrUpdateSignalRTag and pass the returned item to the parent's
 * callbacks.
 */
using TaldeLix.Core.Loggers;
using TaldeLix.Core.Interfaces;
using DevExpress.Blazor;
using DraleLix.Common.Dtos;
using DraleLix.Common.Entities;
using DraleLix.Common.Interfaces;
using DraleLix.Common.Models;
using SyvaTra.Shared.Extensions;
using SyvaTra.Shared.Services;
using SyvaTra.Shared.Services.SignalRs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Mango.Nop.Core.Dtos;


namespace SyvaTra.Shared.Components;

/// <summary>
/// TPalletItem must be a reference type: the form edits the parent's own instance in place, and
/// OnParametersSet uses reference equality to tell when a new pallet is passed in.
/// </summary>
public class PalletItemComponent<TPalletItem> : ComponentBase
    where TPalletItem : class, IMeasuringItemPalletBase
{
    [Inject] public required IEnumerable<IAcLogWriterClientBase> LogWriters { get; set; }
    [Inject] public required DraleLixSignalRClient DraleLixSignalRClient { get; set; }
    [Inject] public required LoggedInModel LoggedInModel { get; set; }
    [Inject] private IDialogService DialogService { get; set; } = null!;

    [Parameter] public required TPalletItem PalletItem { get; set; }
    [Parameter] public required bool IsMeasurable { get; set; }
    [Parameter] public required int ProductId { get; set; }
    [Parameter] public required int MeasuringIndex { get; set; }
    /// <summary>
    /// Optional as a parameter, but saving throws when it is null and approving reads .Value, so
    /// any usage that can save or approve must set it.
    /// </summary>
    [Parameter] public int? AddOrUpdateSignalRTag { get; set; }
    /// <summary>
    /// Null means no upper limit. When set, a TrayQuantity above it disables both buttons; for
    /// example, a maximum of 40 with 41 trays blocks saving.
    /// </summary>
    [Parameter] public int? MaxTrayQuantity { get; set; }
    [Parameter] public Func<TPalletItem, Task>? OnPalletItemSaved { get; set; }
    [Parameter] public Func<TPalletItem, Task>? OnPalletItemValueChanged { get; set; }
    [Parameter] public Func<TPalletItem, Task>? OnPalletItemAudited { get; set; }
    [Parameter] public Func<TPalletItem, Task>? OnPalletItemSaveOrAuditClick { get; set; }

    [Parameter] public bool Editable { get; set; } = true;
    /// <summary>
    /// Kept as state rather than computed on each render, so a save click can keep the button
    /// disabled until the next edit or a new pallet instance.
    /// </summary>
    public bool BtnSaveEnabled { get; set; }

    private bool HasAuditButton => LoggedInModel.IsRevisor && IsOrderItemPallet;
    /// <summary>
    /// True only when the generic item is actually an OrderItemPallet; the approve button and the
    /// RevisorId handling depend on this.
    /// </summary>
    public bool IsOrderItemPallet => OrderItemPallet != null!;
    public OrderItemPallet? OrderItemPallet => PalletItem as OrderItemPallet;
    /// <summary>
    /// Saving needs an editable form, measuring values valid for the current mode, an item not
    /// already marked measured, and the tray limit respected.
    /// </summary>
    private bool GetBtnSaveEnabled() => Editable && PalletItem.IsValidMeasuringValues(IsMeasurable) && !PalletItem.IsMeasured && IsMaxTrayQuantityValid;
    private bool IsMaxTrayQuantityValid => !MaxTrayQuantity.HasValue || PalletItem.TrayQuantity <= MaxTrayQuantity.Value;

    /// <summary>
    /// The approve item keeps its own sequence numbers, so rendering it only conditionally does not
    /// shift the numbering the renderer uses to diff the other items.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxFormLayout>(0);
        builder.AddComponentParameter(1, "Context", "ctxFromLayoutPallet");
        builder.AddComponentParameter(2, "Data", (object)PalletItem);
        builder.AddComponentParameter(3, "CaptionPosition", CaptionPosition.Vertical);
        builder.AddComponentParameter(4, "CssClass", "w-100 measuring-form-layout");
        // Every field edit is routed to OnItemUpdating with the field name and raw value, acting
        // on the PalletItem captured at render time.
        builder.AddComponentParameter(5, "ItemUpdating", EventCallback.Factory.Create<KeyValuePair<string, object>>(this, pair => OnItemUpdating(pair.Key, pair.Value, PalletItem)));
        builder.AddComponentParameter(6, "Enabled", Editable);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(layoutBuilder =>
        {
            layoutBuilder.OpenComponent<DxFormLayoutItem>(8);
            layoutBuilder.AddComponentParameter(9, "ColSpanMd", 1);
            layoutBuilder.AddComponentParameter(10, "BeginRow", true);
            layoutBuilder.AddAttribute(11, "ChildContent", (RenderFragment<object>)(ctxFromLayoutItemPallet => itemBuilder =>
            {
                itemBuilder.OpenElement(12, "b");
                itemBuilder.AddContent(13, MeasuringIndex);
                itemBuilder.AddMarkupContent(14, ". MÉRÉS");
                itemBuilder.CloseElement();
            }));
            layoutBuilder.CloseComponent();

            layoutBuilder.OpenComponent<DxFormLayoutItem>(16);
            layoutBuilder.AddComponentParameter(17, "CaptionCssClass", GetOrderItemPalletsCssClassNames(nameof(IMeasuringItemPalletBase.PalletWeight)));
            layoutBuilder.AddComponentParameter(18, "Field", nameof(IMeasuringItemPalletBase.PalletWeight));
            // The weight inputs are hidden entirely when the item is not measurable, and can only
            // be edited once a product is chosen (ProductId > 0).
            layoutBuilder.AddComponentParameter(19, "Enabled", Editable && IsMeasurable && ProductId > 0);
            layoutBuilder.AddComponentParameter(20, "Visible", IsMeasurable);
            layoutBuilder.AddComponentParameter(21, "Caption", "Rakl.súly(kg)");
            layoutBuilder.AddComponentParameter(22, "ColSpanMd", 2);
            layoutBuilder.CloseComponent();

            layoutBuilder.OpenComponent<DxFormLayoutItem>(24);
            layoutBuilder.AddComponentParameter(25, "CaptionCssClass", GetOrderItemPalletsCssClassNames(nameof(IMeasuringItemPalletBase.TareWeight)));
            layoutBuilder.AddComponentParameter(26, "Field", nameof(IMeasuringItemPalletBase.TareWeight));
            layoutBuilder.AddComponentParameter(27, "Enabled", Editable && IsMeasurable && ProductId > 0);
            layoutBuilder.AddComponentParameter(28, "Visible", IsMeasurable);
            layoutBuilder.AddComponentParameter(29, "Caption", "Tára(kg)");
            layoutBuilder.AddComponentParameter(30, "ColSpanMd", 2);
            layoutBuilder.CloseComponent();

            layoutBuilder.OpenComponent<DxFormLayoutItem>(32);
            layoutBuilder.AddComponentParameter(33, "CaptionCssClass", GetOrderItemPalletsCssClassNames(nameof(IMeasuringQuantity.TrayQuantity)));
            layoutBuilder.AddComponentParameter(34, "Field", nameof(IMeasuringQuantity.TrayQuantity));
            // Tray quantity has no Visible condition, so it is shown in both modes and is the only
            // input when IsMeasurable is false.
            layoutBuilder.AddComponentParameter(35, "Enabled", Editable && ProductId > 0);
            layoutBuilder.AddComponentParameter(36, "Caption", "Rekesz/csomag");
            layoutBuilder.AddComponentParameter(37, "ColSpanMd", 2);
            layoutBuilder.CloseComponent();

            layoutBuilder.OpenComponent<DxFormLayoutItem>(39);
            layoutBuilder.AddComponentParameter(40, "CaptionCssClass", GetOrderItemPalletsCssClassNames(nameof(IMeasuringGrossWeight.GrossWeight)));
            layoutBuilder.AddComponentParameter(41, "Field", nameof(IMeasuringGrossWeight.GrossWeight));
            layoutBuilder.AddComponentParameter(42, "Enabled", Editable && IsMeasurable && ProductId > 0);
            layoutBuilder.AddComponentParameter(43, "Visible", IsMeasurable);
            layoutBuilder.AddComponentParameter(44, "Caption", "Br.súly(kg)");
            layoutBuilder.AddComponentParameter(45, "ColSpanMd", 2);
            layoutBuilder.CloseComponent();

            layoutBuilder.OpenComponent<DxFormLayoutItem>(47);
            layoutBuilder.AddComponentParameter(48, "Caption", "Net(kg)");
            layoutBuilder.AddComponentParameter(49, "ColSpanMd", 1);
            layoutBuilder.AddComponentParameter(50, "Visible", IsMeasurable);
            // Net weight is displayed from PalletItem.NetWeight and never edited here; the field
            // name is passed as a literal for the CSS class lookup.
            layoutBuilder.AddComponentParameter(51, "CaptionCssClass", GetOrderItemPalletsCssClassNames("NetWeight"));
            layoutBuilder.AddAttribute(52, "ChildContent", (RenderFragment<object>)(ctxFromLayoutItemPallet => itemBuilder =>
            {
                itemBuilder.OpenElement(53, "text");
                itemBuilder.AddContent(54, PalletItem.NetWeight);
                itemBuilder.AddContent(55, " kg.");
                itemBuilder.CloseElement();
            }));
            layoutBuilder.CloseComponent();

            layoutBuilder.OpenComponent<DxFormLayoutItem>(57);
            // The save button spans both columns unless it shares the row with the approve button.
            layoutBuilder.AddComponentParameter(58, "ColSpanMd", HasAuditButton ? 1 : 2);
            layoutBuilder.AddAttribute(59, "ChildContent", (RenderFragment<object>)(ctxFromLayoutItemPallet => BuildSaveButton));
            layoutBuilder.CloseComponent();

            if (HasAuditButton)
            {
                layoutBuilder.OpenComponent<DxFormLayoutItem>(65);
                layoutBuilder.AddComponentParameter(66, "ColSpanMd", 1);
                layoutBuilder.AddAttribute(67, "ChildContent", (RenderFragment<object>)(ctxFromLayoutItemPallet => itemBuilder =>
                {
                    itemBuilder.OpenComponent<DxButton>(68);
                    // Approval is possible only for a measured, valid, not yet audited pallet that
                    // respects the tray limit; any later edit clears IsMeasured and disables it
                    // again.
                    itemBuilder.AddComponentParameter(69, "Enabled", Editable && OrderItemPallet!.IsMeasuredAndValid(IsMeasurable) && !OrderItemPallet.IsAudited && IsMaxTrayQuantityValid);
                    itemBuilder.AddComponentParameter(70, "Text", OrderItemPallet!.IsAudited ? "Jóváhagyva" : "Jóváhagy");
                    itemBuilder.AddComponentParameter(71, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, PalletItemAuditedClick));
                    itemBuilder.AddComponentParameter(72, "CssClass", "w-100");
                    itemBuilder.CloseComponent();
                }));
                layoutBuilder.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    private void BuildSaveButton(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxButton>(60);
        builder.AddComponentParameter(61, "Enabled", Editable && BtnSaveEnabled);
        // Id 0 marks a pallet not yet stored. Once a save copies the returned Id back, the label
        // changes to the modify text.
        builder.AddComponentParameter(62, "Text", PalletItem.Id == 0 ? "Mentés" : "Módosít");
        builder.AddComponentParameter(63, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, PalletItemSaveClick));
        builder.AddComponentParameter(64, "CssClass", "w-100");
        builder.CloseComponent();
    }

    private TPalletItem? _btnSavePalletItem;

    protected override void OnParametersSet()
    {
        // Computed for each pallet passed in (the page reuses this component when another item is
        // picked) and after edits; not on every re-render, so a save in progress stays disabled.
        if (ReferenceEquals(_btnSavePalletItem, PalletItem)) return;
        _btnSavePalletItem = PalletItem;
        BtnSaveEnabled = GetBtnSaveEnabled();
    }

    private string? GetOrderItemPalletsCssClassNames(string fieldName)
    {
        // Caption CSS classes are derived by MeasurementService from the field, the current
        // values, the mode and the tray limit.
        return MeasurementService.GetCustomItemPalletsCssClassNames(fieldName, PalletItem, IsMeasurable, MaxTrayQuantity);
    }

    private async Task PalletItemSaveClick()
    {
        // Disabled before any await, so a second click cannot post the same pallet twice. It stays
        // disabled until an edit or a new pallet instance recomputes it.
        BtnSaveEnabled = false;
        var addOrUpdateSignalRTag = AddOrUpdateSignalRTag ?? throw new Exception("PalletItemComponent->PalletItemSaveClick(); AddOrUpdateSignalRTag == null");

        ((IMeasuringItemPalletBase)PalletItem).ModifierId = LoggedInModel.CustomerDto?.Id;

        // Runs before posting, so the parent can adjust the item that is about to be sent.
        if (OnPalletItemSaveOrAuditClick != null) await OnPalletItemSaveOrAuditClick(PalletItem);

        // The returned item's Id is copied onto the edited instance, so this component sees the
        // stored Id even though the parent receives the returned object.
        var responseShippingItemPallet = await DraleLixSignalRClient.PostDataAsync(addOrUpdateSignalRTag, PalletItem);
        if (responseShippingItemPallet != null) //Mono warning hack
        {
            PalletItem.Id = responseShippingItemPallet.Id;
        }
        
        // The saved callback receives the server's returned item, not the edited PalletItem.
        if (OnPalletItemSaved != null) await OnPalletItemSaved(responseShippingItemPallet!);

        // InvokeAsync re-renders on the renderer's synchronization context after the awaits.
        await InvokeAsync(StateHasChanged);
    }

    protected async Task OnItemUpdating(string fieldName, object newValue, TPalletItem palletItem)
    {
        // Disabled while the value is applied and recomputed once the item reflects the new value.
        BtnSaveEnabled = false;

        switch (fieldName)
        {
            case nameof(IMeasuringItemPalletBase.PalletWeight):
                // Pallet weight is rounded to whole kilograms with .NET's default banker's
                // rounding (12.6 gives 13, 12.5 gives 12), and negative entries become 0.
                palletItem.PalletWeight = Math.Round((double)newValue, 0);
                if (palletItem.PalletWeight < 0) palletItem.PalletWeight = 0;
                break;
            case nameof(IMeasuringItemPalletBase.TareWeight):
                // Tare and gross weight keep one decimal; for example, 250.46 becomes 250.5 and -3
                // becomes 0.
                palletItem.TareWeight = Math.Round((double)newValue, 1);
                if (palletItem.TareWeight < 0) palletItem.TareWeight = 0;
                break;
            case nameof(IMeasuringQuantity.TrayQuantity):
                palletItem.TrayQuantity = (int)newValue;
                if (palletItem.TrayQuantity < 0) palletItem.TrayQuantity = 0;
                break;
            case nameof(IMeasuringGrossWeight.GrossWeight):
                palletItem.GrossWeight = Math.Round((double)newValue, 1);
                if (palletItem.GrossWeight < 0) palletItem.GrossWeight = 0;
                break;
        }

        // Any edit marks the pallet as unmeasured. This allows saving again, since saving requires
        // !IsMeasured, and blocks approval until the pallet is measured again.
        palletItem.IsMeasured = false;
        BtnSaveEnabled = GetBtnSaveEnabled();

        // The parent is notified after the value and button state are updated, so it sees the
        // normalized value.
        if (OnPalletItemValueChanged != null) await OnPalletItemValueChanged(palletItem);
    }

    private async Task PalletItemAuditedClick()
    {
        // Without an audit callback the click does nothing, not even the confirmation.
        if (OnPalletItemAudited == null) return;

        if (OrderItemPallet == null) throw new Exception("PalletItemComponent->PalletItemAuditedClick(); OrderItemPallet == null");

        // If the user cancels, the method returns before RevisorId or anything else is changed.
        if (!await DialogService.ShowConfirmBoxAsync("Megerősítés", "Biztoan jóváhagyja a mérést? Jóváhagyás után a mérés nem módosítható!", MessageBoxRenderStyle.Info)) return;

        if (OnPalletItemSaveOrAuditClick != null) await OnPalletItemSaveOrAuditClick(PalletItem);

        // The revisor is set and rendered before posting; if the post returns null it is reset to
        // 0.
        OrderItemPallet.RevisorId = LoggedInModel.CustomerDto.Id;
        await InvokeAsync(StateHasChanged);

        PalletItem.SetParentPropToNull();
        var responseShippingItemPallet = await DraleLixSignalRClient.PostDataAsync(AddOrUpdateSignalRTag!.Value, (TPalletItem)PalletItem);
        // A null response means the post failed: the revisor assignment is undone and an error box
        // is shown.
        if (responseShippingItemPallet == null)
        {
            OrderItemPallet.RevisorId = 0;
            await DialogService.ShowMessageBoxAsync("Hiba", $"Adatok mentése sikertelen volt, ellenőrizze a mérés adatait!", MessageBoxRenderStyle.Danger);
        }

        // The audited callback runs whether or not the post succeeded, and receives null on
        // failure.
        await OnPalletItemAudited(responseShippingItemPallet!);
    }
}
