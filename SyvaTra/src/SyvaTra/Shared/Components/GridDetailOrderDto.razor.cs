/*
 * Shows order DTOs in a grid. As the master grid, it fetches the orders through the SignalR client
 * under a semaphore tied to the OrderDto type, then reloads the grid. Otherwise it shows the list
 * passed in by the caller, with the toolbar hidden by a CSS class.
 */
using TaldeLix.Blazor.Components.Components.Grids;
using TaldeLix.Utils.Extensions;
using DevExpress.Blazor;
using DraleLix.Common;
using DraleLix.Common.Dtos;
using DraleLix.Common.Models;
using DraleLix.Common.Entities;
using SyvaTra.Shared.Databases;
using SyvaTra.Shared.Services.SignalRs;
using Microsoft.AspNetCore.Components;

namespace SyvaTra.Shared.Components;
public partial class GridDetailOrderDto : ComponentBase
{
    [Inject] private DraleLixSignalRClient DraleLixSignalRClient { get; set; } = default!;
    [Inject] private LoggedInModel LoggedInModel { get; set; } = default!;

    private MgGridBase Grid = default!;
    private int _activeTabIndex = 0;

    [Parameter] public bool IsMasterGrid { get; set; } = false;
    [Parameter] public List<OrderDto>? OrderDtos { get; set; } = default!;

    private string GridCss
    {
        get
        {
            if (IsMasterGrid)
                return string.Empty;
            else
                return "hide-toolbar";
        }
    }

    protected override async Task OnInitializedAsync()
    {
        await ReloadDataFromDb();
    }

    private async Task ReloadDataFromDb(bool forceReload = false)
    {
        LoadingPanelVisibility.Visible = true;
        if (IsMasterGrid)
        {
            using (await ObjectLock.GetSemaphore<OrderDto>().UseWaitAsync())
            {
                // A null list is replaced, but an existing one is cleared and refilled in place,
                // so any holder of the same list sees the new orders. A null fetch result becomes
                // empty, and a filled list is refetched only when forceReload is set.
                if (OrderDtos is null)
                    OrderDtos = (await DraleLixSignalRClient.GetAllOrderDtos()) ?? [];
                else if (OrderDtos.Count == 0 || forceReload)
                {
                    OrderDtos.Clear();
                    OrderDtos.AddRange(await DraleLixSignalRClient.GetAllOrderDtos() ?? []);
                }
            }

            // This is skipped while Grid is still null.
            Grid?.Reload();
        }
        LoadingPanelVisibility.Visible = false;
    }

    /// <summary>
    /// This only records the selected tab, so the method awaits nothing.
    /// </summary>
    protected async Task OnActiveTabChanged(int activeTabIndex)
    {
        _activeTabIndex = activeTabIndex;
    }
}
