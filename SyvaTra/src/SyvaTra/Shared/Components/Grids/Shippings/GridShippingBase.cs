/*
 * Grid of shipping records built on the shared grid base, naming the SignalR tags used to fetch
 * all shippings, add one and update one.
 */
using DraleLix.Common.Entities;
using DraleLix.Common.SignalRs;
using SyvaTra.Shared.Services.Loggers;
using Microsoft.AspNetCore.Components;

namespace SyvaTra.Shared.Components.Grids.Shippings;

using DevExpress.Blazor;

public class GridShippingBase : DraleLixGridBase<Shipping>, IGrid
{
    private bool _isFirstInitializeParameterCore;
    private bool _isFirstInitializeParameters;

    /// <summary>
    /// Tags are set in the constructor, so they are in place before any lifecycle method of the
    /// component runs.
    /// </summary>
    public GridShippingBase()
    {
        GetAllMessageTag = SignalRTags.GetShippings;
        AddMessageTag = SignalRTags.AddShipping;
        UpdateMessageTag = SignalRTags.UpdateShipping;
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
