/*
 * Loads products and, for the master grid only, order items for this grid component on
 * initialization, showing a loading panel meanwhile. Products come from the database client's
 * table when missing or forced, and order items come from the SignalR client under a per-type lock
 * before the grid reloads.
 */
using TaldeLix.Blazor.Components.Components.Grids;
using TaldeLix.Core.Extensions;
using TaldeLix.Utils.Extensions;
using DraleLix.Common;
using DraleLix.Common.Dtos;
using DraleLix.Common.Models;
using SyvaTra.Shared.Components.Grids.GenericAttributes;
using SyvaTra.Shared.Databases;
using SyvaTra.Shared.Services.SignalRs;
using Microsoft.AspNetCore.Components;

namespace SyvaTra.Shared.Components;

public partial class GridDetailOrderItemDto
{
	#region Params & Injects

	[Inject] public required DatabaseClient Database { get; set; }

	[Parameter] public bool IsMasterGrid { get; set; }
	[Parameter] public List<OrderItemDto>? OrderItemDtos { get; set; }
	[Parameter] public IEnumerable<ProductDto>? ProductDtos { get; set; }

	private string GridCss => IsMasterGrid ? string.Empty : "hide-toolbar";

	[Inject] private DraleLixSignalRClient DraleLixSignalRClient { get; set; }
	[Inject] private LoggedInModel LoggedInModel { get; set; }

	public MgGridBase Grid = default!;

	#endregion

	protected override async Task OnInitializedAsync()
	{

		await ReloadDataFromDb();
	}

	private async Task ReloadDataFromDb(bool forceReload = false)
	{
		LoadingPanelVisibility.Visible = true;

		if ((ProductDtos is null || !ProductDtos.Any()) || forceReload)
		{
			ProductDtos = await Database.ProductDtoTable.LoadDataAsync(!forceReload);
		}

		if (IsMasterGrid)
		{
			// The semaphore is held until the method returns, so concurrent loads of the shared
			// order-item list cannot interleave.
			using var locker = await ObjectLock.GetSemaphore<OrderItemDto>().UseWaitAsync();

			if (OrderItemDtos is null)
			{
				OrderItemDtos = await DraleLixSignalRClient.GetAllOrderItemDtos() ?? [];
			}
			else if (OrderItemDtos.Count == 0 || forceReload)
			{
				// Refilling the list in place keeps it the same object the parent passed in, so
				// the parent sees the new items.
				OrderItemDtos.Clear();
				OrderItemDtos.AddRange(await DraleLixSignalRClient.GetAllOrderItemDtos() ?? []);
			}

			// Grid is null until the component renders and assigns it, so the reload is skipped on
			// the first load.
			Grid?.Reload();
		}

		LoadingPanelVisibility.Visible = false;
	}
}
