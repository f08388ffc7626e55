/*
 * Configures a grid of generic attribute DTOs that talks to the server through SignalR message
 * tags. As a master grid it requests every attribute. As a detail grid it requests only the
 * attributes of its parent item. For that it fills ContextIds in the order entity id, key group,
 * store id, and picks the key group from the parent's type. New rows in a detail grid take their
 * key group and store id from the same ContextIds, so OnInitializedAsync must have filled them
 * first.
 */
using TaldeLix.Utils.Extensions;
using DevExpress.Blazor;
using DraleLix.Common.Dtos;
using Mango.Nop.Core.Dtos;
using DraleLix.Common.Interfaces;
using DraleLix.Common.SignalRs;
using Microsoft.AspNetCore.Components;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;

namespace SyvaTra.Shared.Components.Grids.GenericAttributes;

public class GridGenericAttributeBase : DraleLixGridBase<GenericAttributeDto>, IGrid
{
    /// <summary>
    /// Positions inside ContextIds, which the by-entity-and-key-group request and
    /// OnCustomizeEditModel both read.
    /// </summary>
    protected const int ContextEntityIdIndex = 0;
    protected const int ContextKeyGroupIndex = 1;
    protected const int ContextStoreIdIndex = 2;

    public GridGenericAttributeBase()
    {
        AddMessageTag = SignalRTags.AddGenericAttributeDto;
        UpdateMessageTag = SignalRTags.UpdateGenericAttributeDto;
    }

    protected override async Task OnInitializedAsync()
    {
        // A tag above zero was already chosen, so the defaults below are skipped and ContextIds is
        // left untouched.
        if (GetAllMessageTag > 0)
        {
            await base.OnInitializedAsync();
            return;
        }

        if (IsMasterGrid)
        {
            GetAllMessageTag = SignalRTags.GetGenericAttributeDtos;
        }
        else
        {
            // ContextIds given by the caller win; the defaults and the key group below are written
            // only when it is null or empty.
            var contextIdsContainResult = ContextIds?.Length > 0;
            if (!contextIdsContainResult)
            {
                // The key group starts as null and is set by the switch; a parent of any other
                // type keeps it null.
                ContextIds = [ParentDataItem!.Id, null, LoggedInModel.CustomerDto.RegisteredInStoreId];
            }
            GetAllMessageTag = SignalRTags.GetGenericAttributeDtosByEntityIdAndKeyGroup;

            if (KeyFieldNameToParentId.IsNullOrWhiteSpace())
            {
                KeyFieldNameToParentId = nameof(IGenericAttributeDto.EntityId);
            }


            switch (ParentDataItem)
            {
                case IProductDto:
                    if (!contextIdsContainResult)
                        ContextIds[ContextKeyGroupIndex] = nameof(Product);
                    break;
                case IOrderDto:
                    if (!contextIdsContainResult)
                        ContextIds[ContextKeyGroupIndex] = nameof(Order);
                    break;
                case IOrderItemDto:
                    if (!contextIdsContainResult)
                        ContextIds[ContextKeyGroupIndex] = nameof(OrderItem);
                    break;
            }
        }

        await base.OnInitializedAsync();
    }

    protected override async Task OnCustomizeEditModel(GridCustomizeEditModelEventArgs e)
    {
        // Only new rows in a detail grid are stamped; for example, under a product they get key
        // group "Product" and the registered store id.
        if (e.IsNew && ParentDataItem is not null && ContextIds is not null)
        {
            var editItem = (GenericAttributeDto)e.EditModel;
            editItem.KeyGroup = (string)ContextIds[ContextKeyGroupIndex]!;
            editItem.StoreId = (int)ContextIds[ContextStoreIdIndex]!;
            editItem.CreatedOrUpdatedDateUTC = DateTime.UtcNow;
            e.EditModel = editItem;
        }
        await base.OnCustomizeEditModel(e);
    }


    private bool _isFirstInitializeParameterCore;
    private bool _isFirstInitializeParameters;

    protected override void OnParametersSet()
    {
        base.OnParametersSet();
        if (_isFirstInitializeParameters)
            return;

        _isFirstInitializeParameters = false;
    }

    protected override async Task SetParametersAsyncCore(ParameterView parameters)
    {
        await base.SetParametersAsyncCore(parameters);
        if (_isFirstInitializeParameterCore)
            return;

        _isFirstInitializeParameterCore = false;
    }
}
