/*
 * On first initialization, chooses which SignalR message loads the stock quantity history rows,
 * then lets the inherited grid base do the loading.
 */
using DevExpress.Blazor;
using DraleLix.Common.Dtos;
using DraleLix.Common.Interfaces;
using DraleLix.Common.Models;
using DraleLix.Common.SignalRs;
using SyvaTra.Shared.Databases;
using SyvaTra.Shared.Services.Loggers;
using SyvaTra.Shared.Services.SignalRs;
using TaldeLix.Blazor.Components.Services;
using TaldeLix.Core.Consts;
using TaldeLix.Core.Extensions;
using TaldeLix.Core.Loggers;
using TaldeLix.Utils.Extensions;
using Microsoft.AspNetCore.Components;
using System.Collections.Concurrent;

namespace SyvaTra.Shared.Components.Grids.Products;

public class GridStockQuantityHistoryDtoBase : DraleLixGridBase<StockQuantityHistoryDto>, IGrid
{
    protected override async Task OnInitializedAsync()
    {
        //Biztosítjuk, hogy csak egyszer fusson le.
        if (GetAllMessageTag > 0)
        {
            await base.OnInitializedAsync();
            return;
        }

        // A master grid loads every history row, while a detail grid is scoped by its parent item.
        if (IsMasterGrid) GetAllMessageTag = SignalRTags.GetStockQuantityHistoryDtos;
        else
        {
            // When no ContextIds are passed in, the parent's Id becomes the single context id; for
            // example, a product with Id 42 gives [42].
            if (ContextIds is null || ContextIds.Length == 0) ContextIds = [ParentDataItem.Id];

            // Only a product parent selects a tag; with any other parent type, GetAllMessageTag is
            // left unchanged.
            if (ParentDataItem is IProductDto) GetAllMessageTag = SignalRTags.GetStockQuantityHistoryDtosByProductId;
        }

        await base.OnInitializedAsync();
    }

    protected override Task SetParametersAsyncCore(ParameterView parameters)
    {
        return base.SetParametersAsyncCore(parameters);
    }
}
