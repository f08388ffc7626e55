/*
 * Configures a shipping-item grid on DraleLixGridBase by choosing SignalR message tags. The
 * constructor sets the add, update and remove tags. OnInitializedAsync then sets the load tag: all
 * items for a master grid, or the items of one shipping document, shipping or partner, depending
 * on the parent row's type.
 */
using DevExpress.Blazor;
using DraleLix.Common.Entities;
using DraleLix.Common.Interfaces;
using DraleLix.Common.SignalRs;
using SyvaTra.Shared.Databases;
using TaldeLix.Utils.Extensions;
using Microsoft.AspNetCore.Components;

namespace SyvaTra.Shared.Components.Grids.ShippingItems;

/// <summary>
/// Szállítmány tételek (ShippingItem) grid komponens.
/// </summary>
public class GridShippingItemBase : DraleLixGridBase<ShippingItem>, IGrid
{
    public GridShippingItemBase()
    {
        AddMessageTag = SignalRTags.AddShippingItem;
        UpdateMessageTag = SignalRTags.UpdateShippingItem;
        // The toolbar offers delete only for an item whose measuring has not started.
        RemoveMessageTag = SignalRTags.RemoveShippingItem;
    }

    protected override async Task OnInitializedAsync()
    {
        // A positive load tag set beforehand takes precedence, and initialization proceeds with it
        // unchanged.
        if (GetAllMessageTag > 0)
        {
            await base.OnInitializedAsync();
            return;
        }

        if (IsMasterGrid)
        {
            GetAllMessageTag = SignalRTags.GetShippingItems;
        }
        else
        {
            // When no context ids are supplied, the parent's Id becomes the only filter value.
            if (ContextIds == null || ContextIds.Length == 0)
                ContextIds = [ParentDataItem.Id];

            // A parent of any other type leaves the load tag as it was.
            switch (ParentDataItem)
            {
                case IShippingDocument:
                    GetAllMessageTag = SignalRTags.GetShippingItemsByDocumentId;
                    // ShippingDocumentId is used as the parent key only if no key field name was
                    // given.
                    if (KeyFieldNameToParentId.IsNullOrWhiteSpace())
                        KeyFieldNameToParentId = nameof(ShippingItem.ShippingDocumentId);
                    break;

                case IShipping:
                    // Shipping and partner parents clear the add tag to 0, so only a document
                    // parent keeps the add tag from the constructor.
                    AddMessageTag = 0;
                    GetAllMessageTag = SignalRTags.GetShippingItemsByShippingId;
                    break;

                case IPartner:
                    AddMessageTag = 0;
                    GetAllMessageTag = SignalRTags.GetShippingItemsByPartnerId;
                    break;
            }
        }

        // Called last so the base starts with the tags chosen above.
        await base.OnInitializedAsync();
    }

    private bool _isFirstInitializeParameters;

    protected override void OnParametersSet()
    {
        base.OnParametersSet();

        if (!_isFirstInitializeParameters)
        {
            _isFirstInitializeParameters = false;
        }
    }

    private bool _isFirstInitializeParameterCore;

    protected override async Task SetParametersAsyncCore(ParameterView parameters)
    {
        await base.SetParametersAsyncCore(parameters); // fontos

        if (!_isFirstInitializeParameterCore)
        {
            _isFirstInitializeParameterCore = false;
        }
    }
}
