/*
 * Grid of stock taking items on the shared grid base, fed through the SignalR tag for fetching all
 * items.
 */
using SyvaTra.Shared.Services.Loggers;
using Microsoft.AspNetCore.Components;

namespace SyvaTra.Shared.Components.Grids.StockTakingItems;

using DevExpress.Blazor;
using DraleLix.Common.Entities;
using DraleLix.Common.SignalRs;

public class GridStockTakingItemBase : DraleLixGridBase<StockTakingItem>, IGrid
{
    private bool _isFirstInitializeParameterCore;
    private bool _isFirstInitializeParameters;

    /// <summary>
    /// Only the fetch-all tag is set; no add or update tags are given, unlike the shipping grid.
    /// </summary>
    public GridStockTakingItemBase()
    {
        GetAllMessageTag = SignalRTags.GetStockTakingItems;
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
    }

    protected override void OnParametersSet()
    {
        base.OnParametersSet();
        if (!_isFirstInitializeParameters)
        {
            _isFirstInitializeParameters = false;
        }
    }

    protected override async Task SetParametersAsyncCore(ParameterView parameters)
    {
        await base.SetParametersAsyncCore(parameters);
        if (!_isFirstInitializeParameterCore)
        {
            _isFirstInitializeParameterCore = false;
        }
    }
}
