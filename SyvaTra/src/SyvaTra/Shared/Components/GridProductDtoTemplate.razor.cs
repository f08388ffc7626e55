/*
 * Code-behind for a product grid component. Only the master instance loads products from the
 * database when it initializes, and it clears the per-product order caches on each reload. When a
 * detail tab is selected, that product's orders or order items are fetched over SignalR. Each
 * result is cached by product id under its own semaphore and stored as the current list for that
 * tab. Clearing the caches on reload means later tab switches fetch again.
 */
using TaldeLix.Blazor.Components.Components.Grids;
using TaldeLix.Core.Helpers;
using TaldeLix.Core.Interfaces;
using TaldeLix.Core.Loggers;
using TaldeLix.Services.SignalRs;
using TaldeLix.Utils.Extensions;
using DevExpress.Blazor;
using DraleLix.Common;
using DraleLix.Common.Dtos;
using DraleLix.Common.Interfaces;
using DraleLix.Common.Models;
using SyvaTra.Shared.Components.Grids.GenericAttributes;
using SyvaTra.Shared.Components.Grids.Products;
using SyvaTra.Shared.Databases;
using SyvaTra.Shared.Services.Loggers;
using SyvaTra.Shared.Services.SignalRs;
using Microsoft.AspNetCore.Components;
using Nop.Core;
using System.Diagnostics.CodeAnalysis;
namespace SyvaTra.Shared.Components;

public partial class GridProductDtoTemplate : ComponentBase
{
	[Inject] private SyvaTra.Shared.Services.SignalRs.DraleLixSignalRClient DraleLixSignalRClient { get; set; } = null!;

	[Inject] private IEnumerable<IAcLogWriterClientBase> LogWriters { get; set; } = null!;
	private LoggerClient<GridShippingDocument> _logger = default!;
	[Inject] private LoggedInModel LoggedInModel { get; set; } = null!;
	[Inject] public required DatabaseClient Database { get; set; }

	/// <summary>
	/// Each cache has its own single-slot semaphore. Concurrent requests for the same product wait
	/// for one fetch instead of sending duplicate calls, which matters because a plain Dictionary
	/// is not safe for concurrent writes.
	/// </summary>
	private readonly SemaphoreSlim _lockOrderDtosByProductId = new(1);
	private readonly SemaphoreSlim _lockOrderItemDtosByProductId = new(1);
	private readonly Dictionary<int, List<OrderDto>> _orderDtosByProductId = [];
	private readonly Dictionary<int, List<OrderItemDto>> _orderItemDtosByProductId = [];

	/// <summary>
	/// Grids that are not the master get the "hide-toolbar" class.
	/// </summary>
	private string GridCss => IsMasterGrid ? string.Empty : "hide-toolbar";

	protected override async Task OnInitializedAsync()
	{
		_logger = new LoggerClient<GridShippingDocument>(LogWriters.ToArray());

		await ReloadDataFromDb(false);
	}

	public async Task ReloadDataFromDb(bool forceReload)
	{
		if (!IsMasterGrid)
			return;

		LoadingPanelVisibility.Visible = true;
                // Products load when the collection is null or empty, or when forceReload is true.
                // LoadDataAsync receives the inverse of forceReload, so a forced reload passes
                // false.
                if (ProductDtos == null || !ProductDtos.Any() || forceReload)
                {
                        var productDtos = await Database.ProductDtoTable.LoadDataAsync(!forceReload);
                        // Create new collection so the Grid detects the change
                        ProductDtos = new AcObservableCollection<ProductDto>(productDtos);
                }

		// The caches are cleared even when the products were not reloaded.
		_orderDtosByProductId.Clear();
		_orderItemDtosByProductId.Clear();

		LoadingPanelVisibility.Visible = false;
	}

        public GridProductDto Grid { get; set; } = null!;

	[Parameter] public bool IsMasterGrid { get; set; }
        [Parameter] public AcObservableCollection<ProductDto>? ProductDtos { get; set; }

	private async Task<List<OrderDto>> GetOrderDtosFromDbAsync(int productId)
	{
		using (await _lockOrderDtosByProductId.UseWaitAsync())
		{
			if (_orderDtosByProductId.TryGetValue(productId, out var ret))
				return ret;

			// A null reply is stored as an empty list, so a product with no orders is cached and
			// not fetched again.
			ret = await DraleLixSignalRClient.GetAllOrderDtoByProductId(productId) ?? new List<OrderDto>();

			_orderDtosByProductId[productId] = ret;

			return _currentOrderDtos = ret;
		}
	}

	private async Task<List<OrderItemDto>> GetOrderItemDtosFromDbAsync(int productId)
	{
		using (await _lockOrderItemDtosByProductId.UseWaitAsync())
		{
			if (_orderItemDtosByProductId.TryGetValue(productId, out var ret))
				return ret;

			ret = await DraleLixSignalRClient.GetAllOrderItemDtoByProductId(productId) ?? new List<OrderItemDto>();

			_orderItemDtosByProductId[productId] = ret;

			return _currentOrderItemDtos = ret;
		}
	}

	protected async Task OnFocusedRowChanged(GridFocusedRowChangedEventArgs e)
	{
		// Non-administrators return before the focused row is read.
		if (!LoggedInModel.IsAdministrator)
			return;

		var productDto = (ProductDto)e.DataItem;
	}

	private int _activeTabIndex;
	private List<OrderDto>? _currentOrderDtos;
	private List<OrderItemDto>? _currentOrderItemDtos;
	protected async Task OnActiveTabChanged(int activeTabIndex, int productId)
	{
		_activeTabIndex = activeTabIndex;
		switch (_activeTabIndex)
		{
			// Tab 1 shows orders and tab 2 shows order items; any other index changes nothing.
			// Setting the list to null first drops the previous product's list while the fetch is
			// awaited.
			case 1:
				_currentOrderDtos = null;
				_currentOrderDtos = await GetOrderDtosFromDbAsync(productId);
				break;
			case 2:
				_currentOrderItemDtos = null;
				_currentOrderItemDtos = await GetOrderItemDtosFromDbAsync(productId);
				break;
			default:
				break;
		}
	}

}
