/*
 * Code-behind for a grid of shipping item pallets. When it is the master grid, it fills the bound
 * list from the SignalR client after the first render, under a per-type semaphore, and shows the
 * product columns if any pallet carries product data. Detail grids keep the list their parent
 * supplies.
 */
using TaldeLix.Utils.Extensions;
using DevExpress.Blazor;
using DraleLix.Common;
using DraleLix.Common.Entities;
using DraleLix.Common.Models;
using SyvaTra.Shared.Databases;
using SyvaTra.Shared.Services.SignalRs;
using Microsoft.AspNetCore.Components;
using System.Threading.Tasks;

namespace SyvaTra.Shared.Components
{
	public partial class GridShippingItemPallets
	{
	#region ==================================== Parameters ====================================

		[Inject] public required DatabaseClient Database { get; set; }
		[Inject] private LoggedInModel LoggedInModel { get; set; } = null!;
		[Inject] private DraleLixSignalRClient DraleLixSignalRClient { get; set; } = null!;

		[Parameter] public bool IsMasterGrid { get; set; }
		[Parameter] public List<ShippingItemPallet> ShippingItemPallets { get; set; } = null!;

	#endregion ==================================== Parameters ====================================


	#region ==================================== Lifecycle ====================================

		public MgGridBase gridOrderItemPallet = null!;
		/// <summary>
		/// With forceReload false, a non-empty list is kept as it is. With true, the list is
		/// cleared and refetched in place, and the grid then reloads outside the lock.
		/// </summary>
		private async Task ReloadDataFromDb(bool forceReload = false)
		{
			if (!IsMasterGrid) return;

			// The shared ShippingItemPallet semaphore serialises this clear-and-refill with any
			// other code that takes the same lock.
			using (await ObjectLock.GetSemaphore<ShippingItemPallet>().UseWaitAsync())
			{
				ShippingItemPallets ??= [];

				if (ShippingItemPallets.Count == 0 || forceReload)
				{
					ShippingItemPallets.Clear();
					// A null reply from the client becomes an empty list.
					ShippingItemPallets.AddRange(await DraleLixSignalRClient.GetShippingItemPallets() ?? []);

					if (ShippingItemPallets.Any(sip => sip.ShippingItem?.ProductDto != null))
					{
						// BeginUpdate/EndUpdate groups the two visibility changes into one grid
						// update.
						gridOrderItemPallet.BeginUpdate();

						gridOrderItemPallet.GetColumns().FirstOrDefault(x => x.Name == "ProductId")!.Visible = true;
						gridOrderItemPallet.GetColumns().FirstOrDefault(x => x.Name == "ProductName")!.Visible = true;

						gridOrderItemPallet.EndUpdate();
					}
				}
			}

			if (forceReload)
			{
				gridOrderItemPallet?.Reload();
			}
		}

		/// <summary>
		/// Only the main grid loads its own rows; a detail grid shows whatever list its parent
		/// passes in. The load runs after the first render, once @ref has set the grid whose
		/// product columns it may show.
		/// </summary>
		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			if (firstRender && IsMasterGrid)
			{
				await this.ReloadDataFromDb();
				StateHasChanged();
			}

			await base.OnAfterRenderAsync(firstRender);
		}

	#endregion ==================================== Lifecycle ====================================
	}
}
