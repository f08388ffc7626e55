/*
 * Configures a shipping-document grid on top of DraleLixGridBase by choosing the SignalR message
 * tags it uses. The constructor sets the add, update and remove tags. OnInitializedAsync then
 * picks the load tag before handing over to the base initialization: the full list for a master
 * grid, or a list filtered by the type of the parent row.
 */
using DevExpress.Blazor;
using DraleLix.Common.Entities;
using DraleLix.Common.Interfaces;
using DraleLix.Common.SignalRs;
using SyvaTra.Shared.Databases;
using TaldeLix.Utils.Extensions;
using Microsoft.AspNetCore.Components;

namespace SyvaTra.Shared.Components.Grids.ShippingDocuments;

/// <summary>
/// Szállítólevelek grid komponens.
/// </summary>
public class GridShippingDocumentBase : DraleLixGridBase<ShippingDocument>, IGrid
{
    public GridShippingDocumentBase()
    {
        AddMessageTag = SignalRTags.AddShippingDocument;
        UpdateMessageTag = SignalRTags.UpdateShippingDocument;
        // The toolbar offers delete only for a document whose items are all unmeasured.
        RemoveMessageTag = SignalRTags.RemoveShippingDocument;
    }

    protected override async Task OnInitializedAsync()
    {
        // A load tag that is already above zero, such as one supplied from outside, is kept. No
        // parent-based choice is made, and the base initializes with that tag.
        if (GetAllMessageTag > 0)
        {
            await base.OnInitializedAsync();
            return;
        }

        if (IsMasterGrid)
        {
            GetAllMessageTag = SignalRTags.GetShippingDocuments;
        }
        else
        {
            // When no context ids are given, the filter falls back to the parent row's own id. For
            // example, a partner with Id 7 yields ContextIds [7].
            if (ContextIds == null || ContextIds.Length == 0)
                ContextIds = [ParentDataItem.Id];

            // Only the first matching interface counts. A parent that matches none of them leaves
            // GetAllMessageTag unchanged.
            switch (ParentDataItem)
            {
                case IShipping:
                    GetAllMessageTag = SignalRTags.GetShippingDocumentsByShippingId;
                    // The parent key property name is filled in only when the caller left it
                    // empty, so an explicit setting is kept.
                    if (KeyFieldNameToParentId.IsNullOrWhiteSpace())
                        KeyFieldNameToParentId = nameof(ShippingDocument.ShippingId);
                    break;
                case IProductDto:
                    // Under a product parent the add tag is cleared to 0. The update and remove
                    // tags set in the constructor stay as they are.
                    AddMessageTag = 0;
                    GetAllMessageTag = SignalRTags.GetShippingDocumentsByProductId;
                    break;
                case IPartner:
                    GetAllMessageTag = SignalRTags.GetShippingDocumentsByPartnerId;
                    if (KeyFieldNameToParentId.IsNullOrWhiteSpace())
                        KeyFieldNameToParentId = nameof(ShippingDocument.PartnerId);
                    break;
            }
        }

        // Runs after the tags have been chosen, so the base initialization sees the final values.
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
