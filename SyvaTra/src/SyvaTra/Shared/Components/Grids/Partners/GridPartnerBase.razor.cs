/*
 * Sets up the partner grid by giving the inherited grid base the three SignalR message tags it
 * uses to load all partners, add one and update one. The lifecycle overrides below pass straight
 * on to the base class.
 */
using TaldeLix.Blazor.Components.Components.Grids;
using TaldeLix.Core.Extensions;
using TaldeLix.Core.Loggers;
using Microsoft.AspNetCore.Components;
using DevExpress.Blazor;
using System.Collections.Concurrent;
using DraleLix.Common.Entities;
using DraleLix.Common.SignalRs;
using SyvaTra.Shared.Services.Loggers;
using SyvaTra.Shared.Services.SignalRs;

namespace SyvaTra.Shared.Components.Grids.Partners;

public class GridPartnerBase : DraleLixGridBase<Partner>, IGrid
{
    private bool _isFirstInitializeParameterCore;
    private bool _isFirstInitializeParameters;

    /// <summary>
    /// The tags are set in the constructor, so they are in place before Blazor runs any parameter
    /// or initialization step of the base grid.
    /// </summary>
    public GridPartnerBase()
    {
        GetAllMessageTag = SignalRTags.GetPartners;
        AddMessageTag = SignalRTags.AddPartner;
        UpdateMessageTag = SignalRTags.UpdatePartner;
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
