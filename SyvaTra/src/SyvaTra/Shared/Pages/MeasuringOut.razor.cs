/*
 * Renders a Blazor page where logged-in users measure pallets of pending orders for a chosen day
 * and revisors approve finished measurements. On init it subscribes to the SignalR client and
 * loads orders through RefreshOrdersFromDb, which fills the calendar date list, the day's order
 * list and the selected order. Pushed SignalR messages then patch those same in-memory lists under
 * a shared lock, and UI handlers edit pallet rows and call the server to start or complete
 * measuring. PrepareOrderItemDtos must run on every order before it is shown, since the pallet
 * handlers rely on its back-links and on at least one pallet row per item. Dispose removes the
 * SignalR subscription.
 */
using TaldeLix.Blazor.Components.Components.CardViews;
using TaldeLix.Core.Extensions;
using TaldeLix.Services.SignalRs;
using DevExpress.Blazor;
using DraleLix.Common.Dtos;
using DraleLix.Common.Entities;
using DraleLix.Common.Enums;
using DraleLix.Common.Models;
using DraleLix.Common.SignalRs;
using SyvaTra.Shared.Extensions;
using SyvaTra.Shared.Models;
using SyvaTra.Shared.Services;
using SyvaTra.Shared.Services.Loggers;
using SyvaTra.Shared.Services.SignalRs;
using Microsoft.AspNetCore.Components;
using Mango.Nop.Core.Extensions;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using System.Linq.Expressions;
using System.Security;
using System.Threading;

namespace SyvaTra.Shared.Pages
{
	[Route("/MeasuringOut")]
	public partial class MeasuringOut : IDisposable
	{
		public bool LoadingPanelVisible { get; set; } = true;


		private LoggerClient _logger = null!;
		private string? _errorText;

		private enum MeasuringTab { DailyTasks, Measuring }
		private MeasuringTab _activeTab = MeasuringTab.DailyTasks;
		/// <summary>
		/// Guards _measuringDates, SelectedDayOrders and their item and pallet lists, which the
		/// SignalR handler changes off the render thread while RefreshOrdersFromDb may be replacing
		/// them.
		/// </summary>
		private readonly Lock _lock = new();

		/// <summary>
		/// False while a pallet save or audit is in flight; OnOrderItemPalletSaved sets it back to
		/// true whether or not the save succeeded.
		/// </summary>
		private bool _enablePalletItems = true;

		/// <summary>
		/// Number of days sent to the server when loading pending orders; RefreshOrdersFromDb
		/// stores each value it gets, so later reloads reuse it.
		/// </summary>
		private int _lastDaysCount = 1;

		[Inject] public required IEnumerable<TaldeLix.Core.Loggers.IAcLogWriterClientBase> LogWriters { get; set; }
		[Inject] public required DraleLixSignalRClient DraleLixSignalRClient { get; set; }
		[Inject] public required NavigationManager NavManager { get; set; }
		[Inject] private IDialogService DialogService { get; set; } = null!;
		[Inject] public required LoggedInModel LoggedInModel { get; set; }

		public bool HasMeasuringAccess;
		public bool IsAllOrderItemPalletAudited => SelectedOrder?.IsAllOrderItemAudited == true;

		/// <summary>
		/// Starts with three statuses selected; an empty selection means no filtering in
		/// FilteredOrders.
		/// </summary>
		private IEnumerable<MeasuringStatus> _statusFilter = new[] { MeasuringStatus.NotStarted, MeasuringStatus.Started, MeasuringStatus.Finnished };

		private DateTime SelectedDate = default!;
		private List<MeasuringDateSelectorModel> _measuringDates = default!;

		private List<OrderDto>? SelectedDayOrders { get; set; }

		private OrderDto? SelectedOrder { get; set; }

		/// <summary>
		/// Returns an empty list before the first load, the whole day list when the filter is
		/// empty, and otherwise a new list of orders whose status is selected.
		/// </summary>
		private IReadOnlyList<OrderDto> FilteredOrders
		{
			get
			{
				if (SelectedDayOrders is null) return [];
				return _statusFilter.Any()
					? SelectedDayOrders.Where(o => _statusFilter.Contains(o.MeasuringStatus)).ToList()
					: SelectedDayOrders;
			}
		}

		protected override async Task OnInitializedAsync()
		{
			LoadingPanelVisible = true;

			_logger = new LoggerClient<MeasuringOut>([.. LogWriters]);
			_logger.Info(nameof(OnInitializedAsync));

			DraleLixSignalRClient.OnMessageReceived += SignalRClientOnMessageReceived;

			// Loads today with the stored day count; the handler is subscribed first, so pushes
			// that arrive during the load can also reach the lists.
			await RefreshOrdersFromDb(DateTime.Now, _lastDaysCount);

			await base.OnInitializedAsync();
		}

		private async Task SignalRClientOnMessageReceived(int messageTag, SignalResponseDataMessage? responseDataMessage)
		{
			// Ignores every push while logged out and any tag outside the listed set, before any
			// payload is read.
			if (!LoggedInModel.IsLoggedIn || messageTag is not (502 or 500 or 501 or 503 or 540)) return;

			try
			{
				switch (messageTag)
				{
					// receive removed OrderItem
					case SignalRTags.SendOrderItemDeleted:
						var orderItem = responseDataMessage?.GetResponseData<OrderItem>();
						if (orderItem == null)
						{
							_logger.Error($"MeasuringOut.SignalRClientOnMessageReceived message == null; messageTag: {messageTag}");
							break;
						}
						// Each case mutates shared lists only inside the lock and calls
						// StateHasChanged after releasing it; a break inside the using block
						// leaves the switch, releases the lock and skips the re-render.
						using (_lock.EnterScope())
						{
							var orderDto = SelectedDayOrders?.FirstOrDefault(o => o.OrderItemDtos.Any(oi => oi.Id == orderItem.Id));
							orderDto?.OrderItemDtos.RemoveAll(oi => oi.Id == orderItem.Id);
						}
						await InvokeAsync(StateHasChanged);
						break;

					// receive updated OrderDtos from DraleLixSignalRServer
					case SignalRTags.SendOrderChanged:
						{
							var orderDto = responseDataMessage?.GetResponseData<OrderDto>();
							if (orderDto == null)
							{
								_logger.Error($"MeasuringOut.SignalRClientOnMessageReceived message == null; messageTag: {messageTag}");
								break;
							}
							// An order with no receipt date can match neither the date list nor
							// SelectedDate, so it is skipped.
							if (orderDto.DateOfReceipt == null) break;

							using (_lock.EnterScope())
							{
								
								// Adds a calendar entry only when the pushed day is new; the entry
								// is built from DateOfReceipt, whereas a full load builds entries
								// from DateOfReceiptOrCreated.
								if (_measuringDates.All(x => x.DateTime.Date != orderDto.DateOfReceipt!.Value.Date))
									_measuringDates.Add(new MeasuringDateSelectorModel(orderDto.Id, orderDto.DateOfReceipt.Value.Date, orderDto.IsMeasured));

								// Pushes for other days update only the calendar; SelectedDate
								// holds a date with no time part, so the comparison is by day.
								if (SelectedDate != orderDto.DateOfReceipt.Value.Date) break;
								if (SelectedOrder?.Id == orderDto.Id)
								{
									// Copying into the existing SelectedOrder keeps the instance
									// the page is bound to; the copy is re-prepared afterwards so
									// its items and pallets point back to it.
									orderDto.CopyTo(SelectedOrder);
									PrepareOrderItemDtos(SelectedOrder);
								}
								else
								{
									PrepareOrderItemDtos(orderDto);
									SelectedDayOrders?.UpdateCollection(orderDto);
								}
							}

							await InvokeAsync(StateHasChanged);
							break;
						}

					// receive measured OrderItemDto
					case SignalRTags.SendOrderItemChanged:
						var orderItemDto = responseDataMessage?.GetResponseData<OrderItemDto>();
						if (orderItemDto == null)
						{
							_logger.Error($"MeasuringOut.SignalRClientOnMessageReceived message == null; messageTag: {messageTag}");
							break;
						}

						using (_lock.EnterScope())
						{
							var currentOrderItemDto = SelectedDayOrders?
								.FirstOrDefault(x => x.OrderItemDtos.Any(x => x.Id == orderItemDto.Id))?
								.OrderItemDtos.FirstOrDefault(x => x.Id == orderItemDto.Id);
							if (currentOrderItemDto == null) break;

							// Only Quantity and generic attributes are taken from the pushed item;
							// its pallets and other fields on the local item stay as they are.
							currentOrderItemDto.Quantity = orderItemDto.Quantity;
							currentOrderItemDto.GenericAttributes.UpdateBaseEntityCollection(orderItemDto.GenericAttributes);
						}

						await InvokeAsync(StateHasChanged);
						break;

					// receive measured OrderItemPallet
					case SignalRTags.SendOrderItemPalletChanged:
						var orderItemPallet = responseDataMessage?.GetResponseData<OrderItemPallet>();
						if (orderItemPallet == null)
						{
							_logger.Error($"MeasuringOut.SignalRClientOnMessageReceived message == null; messageTag: {messageTag}");
							break;
						}

						using (_lock.EnterScope())
						{
							var orderItems = SelectedDayOrders?.FirstOrDefault(x => x.OrderItemDtos.Any(x => x.Id == orderItemPallet.OrderItemId))?.OrderItemDtos;
							var currentOrderItem = orderItems?.FirstOrDefault(x => x.Id == orderItemPallet.OrderItemId);
							if (currentOrderItem == null) break;

							// Links the pushed pallet to the local item so the CSS and validity
							// helpers, which read orderItemPallet.OrderItemDto, work on it.
							orderItemPallet.OrderItemDto = currentOrderItem;
							var lastPalletItemIndex = currentOrderItem.OrderItemPallets.Count;
							// A new, unsaved pallet row (Id 0) is kept last, so a pushed saved
							// pallet that isn't listed yet goes in just before it. For example,
							// with [saved, new] the count is 2 and the pallet is inserted at index
							// 1, giving [saved, pushed, new]; a listed one is replaced. This relies
							// on PrepareOrderItemDtos leaving at least one row per item.
							if (currentOrderItem.OrderItemPallets[lastPalletItemIndex - 1].Id == 0 && currentOrderItem.OrderItemPallets.All(x => x.Id != orderItemPallet.Id))
								currentOrderItem.OrderItemPallets.Insert(lastPalletItemIndex - 1, orderItemPallet);
							else
								currentOrderItem.OrderItemPallets.UpdateCollection(orderItemPallet);
						}

						await InvokeAsync(StateHasChanged);

						break;

					case SignalRTags.SendProductChanged:
						var saveOrUpdateResultDto = responseDataMessage?.GetResponseData<ProductDto>();
						if (saveOrUpdateResultDto == null)
						{
							_logger.Error($"MeasuringOut.SignalRClientOnMessageReceived message == null; messageTag: {messageTag}");
							break;
						}

						await InvokeAsync(StateHasChanged);
						break;

					default:
						_logger.Error($"MeasuringOut.SignalRClientOnMessageReceived message == null; messageTag: {messageTag}");
						break;
				}
			}
			catch (Exception ex)
			{
				_logger.Error($"MeasuringOut.SignalRClientOnMessageReceived ERROR; messageTag: {messageTag}", ex);
			}
		}

		private async Task RefreshOrdersFromDb(DateTime dateTime, int lastDaysCount)
		{
			LoadingPanelVisible = true;
			_lastDaysCount = lastDaysCount;
			// The day alone: the 500 handler compares it with the pushed order's day.
			SelectedDate = dateTime.Date;
			
			// A null server result counts as no orders; the rest are filtered by the user's
			// measuring access and sorted by receipt date.
			var orders = ( (await DraleLixSignalRClient.GetPendingOrderDtosForMeasuring(_lastDaysCount) ?? [])
							.Where(o => o.HasMeasuringAccess(LoggedInModel.CustomerDto?.Id, LoggedInModel.IsRevisor)))
							.OrderBy(o => o.DateOfReceipt).ToList();

			using (_lock.EnterScope())
			{
				// The date list covers every fetched order across all loaded days, not just the
				// selected one.
				_measuringDates = [..
					orders.Select(order => new MeasuringDateSelectorModel(order.Id, order.DateOfReceiptOrCreated, order.IsMeasured))];

				// Each order kept for the day is prepared below, so every item has at least one
				// pallet row before it is shown.
				SelectedDayOrders = orders.Where(order => MeasurementService.DaysEqual(order.DateOfReceiptOrCreated, dateTime)).OrderBy(x => x.DateOfReceipt).ToList();
				foreach (var orderDto in SelectedDayOrders)
				{
					PrepareOrderItemDtos(orderDto);
				}

				// Revisors get the first order that is measured but not complete; others get the
				// first order with no owner, or one they own that isn't measured yet. If none
				// matches, the first order of the day is taken, and null when the day is empty.
				SelectedOrder = LoggedInModel.IsRevisor ?
									SelectedDayOrders.FirstOrDefault(o => o is {IsComplete: false, IsMeasured: true}) ?? SelectedDayOrders.FirstOrDefault() :
									SelectedDayOrders.FirstOrDefault(o => o.MeasurementOwnerId == 0 ||
									 (o.MeasurementOwnerId == LoggedInModel.CustomerDto?.Id && !o.IsMeasured)) ?? SelectedDayOrders.FirstOrDefault();
			}
			LoadingPanelVisible = false;
		}

		private async Task OnMeasuringDateChanged(DateTime selectedDateTime)
		{
			await RefreshOrdersFromDb(selectedDateTime, _lastDaysCount);
		}

		private void OnCustomDisabledMeasuringDate(CalendarCustomDisabledDateEventArgs args)
		{
			MeasurementService.OnCustomDisabledDate(args, _measuringDates);
		}

		private string? GetMeasuringDateCssClassNames(DateTime date)
		{
			return MeasurementService.GetShippingDateCssClassNames(date, _measuringDates);
		}

		private string? GetOrderItemPalletsCssClassNames(string fieldName, OrderItemPallet orderItemPallet)
		{
			return MeasurementService.GetCustomItemPalletsCssClassNames(fieldName, orderItemPallet, orderItemPallet.OrderItemDto.IsMeasurable);
		}

		private bool IsOrderItemPalletMeasuredAndValid(OrderItemPallet orderItemPallet)
		{
			return MeasurementService.IsCustomItemPalletMeasuredAndValid(orderItemPallet, orderItemPallet.OrderItemDto.IsMeasurable);
		}

		private async Task OnSelectedOrderChanged(SelectedDataItemChangedEventArgs<OrderDto> eventArgs)
		{
			var selectedOrder = eventArgs.DataItem;
			// While the loading panel is shown the status refresh is skipped, but access is still
			// applied, for a null selection too.
			if (selectedOrder is not null && !LoadingPanelVisible)
				await RefreshOrderStatusFromDbAsync(selectedOrder);
			await ApplyMeasuringAccessAsync(selectedOrder);
		}


		private Task OnOrderItemPalletValueChanged(OrderItemPallet? orderItemPallet, OrderItemDto selectedOrderItemDto)
		{
			StateHasChanged();
			return Task.CompletedTask;
		}

		/// <summary>
		/// Disables pallet editing and renders before handing the pallet to the save handler, which
		/// re-enables it.
		/// </summary>
		private async Task OnOrderItemAudited(OrderItemPallet? orderItemPallet, OrderItemDto selectedOrderItemDto)
		{
			if (orderItemPallet == null) return;
			_enablePalletItems = false;

			await InvokeAsync(StateHasChanged);

			await OnOrderItemPalletSaved(orderItemPallet, selectedOrderItemDto);
		}

		/// <summary>
		/// Only disables editing; re-enabling is left to OnOrderItemPalletSaved.
		/// </summary>
		private async Task OnOrderItemSaveOrAuditClick(OrderItemPallet? orderItemPallet, OrderItemDto selectedOrderItemDto)
		{
			if (orderItemPallet != null)
			{
				_enablePalletItems = false;
				await InvokeAsync(StateHasChanged);
			}
		}

		/// <summary>
		/// A null pallet means the save failed and an error box is shown; otherwise the saved
		/// pallet is linked to its item and passed to UpdateCollection on the item's pallet list.
		/// </summary>
		private async Task OnOrderItemPalletSaved(OrderItemPallet? orderItemPallet, OrderItemDto selectedOrderItemDto)
		{
			if (orderItemPallet != null)
			{
				orderItemPallet.OrderItemDto = selectedOrderItemDto;
				selectedOrderItemDto.OrderItemPallets.UpdateCollection(orderItemPallet);
			}
			else
				await DialogService.ShowMessageBoxAsync("Hiba", "Adatok mentése sikertelen volt, ellenőrizze a mérés adatait!", MessageBoxRenderStyle.Danger);

			_enablePalletItems = true;
			await InvokeAsync(StateHasChanged);
		}

		private Task AddNewPalletItemClick(OrderItemDto selectedOrderItemDto)
		{
			// Indexing from the end requires a non-empty list, which PrepareOrderItemDtos
			// provides.
			var lastItem = selectedOrderItemDto.OrderItemPallets[^1];

			// A new row is added only when the last row is saved (Id above 0), so there is at most
			// one unsaved row and it is always last.
			if (lastItem.Id > 0)
			{
				selectedOrderItemDto.OrderItemPallets.Add(MeasurementService.CreateNewOrderItemPallet(selectedOrderItemDto, LoggedInModel.CustomerDto));
				StateHasChanged();
			}

			return Task.CompletedTask;
		}

		private Task LastPalletItemDeleteClick(OrderItemDto selectedOrderItemDto)
		{
			// Never removes the only row, and never a saved row: with [saved, new] the new row
			// goes; with [saved, saved] or [new] nothing changes.
			if (selectedOrderItemDto.OrderItemPallets.Count <= 1) return Task.CompletedTask;

			var lastItem = selectedOrderItemDto.OrderItemPallets[^1];
			if (lastItem.Id > 0) return Task.CompletedTask;

			selectedOrderItemDto.OrderItemPallets.Remove(lastItem);

			StateHasChanged();
			return Task.CompletedTask;
		}

		private async Task OnOrdersRefreshClick()
		{
			// Reloads the day of the first listed order, or today when the list is empty or not
			// loaded.
			await RefreshOrdersFromDb(SelectedDayOrders?.FirstOrDefault()?.DateOfReceiptOrCreated ?? DateTime.Now, _lastDaysCount);
			StateHasChanged();
		}

		private async Task OnStartMeasuringClick()
		{
			// Measuring can start only on an order without an owner; revisors must confirm first,
			// as the started measurement then can't be finished by anyone else.
			if (SelectedOrder == null || !LoggedInModel.IsLoggedIn || SelectedOrder.MeasurementOwnerId != 0) return;

			if (LoggedInModel.IsRevisor &&
				!await DialogService.ShowConfirmBoxAsync("Megerősítés", "Ha elindítja a mérést, senki más nem tudja befelyezni! Biztoan folytatja?", MessageBoxRenderStyle.Info)) return;

			var orderDto = await DraleLixSignalRClient.StartMeasuring(SelectedOrder.Id, LoggedInModel.CustomerDto.Id);
			if (orderDto != null)
			{
				// The server's copy is prepared and passed to UpdateCollection on the day list,
				// then becomes the selected order.
				PrepareOrderItemDtos(orderDto);
				SelectedDayOrders?.UpdateCollection(orderDto);
				SelectedOrder = orderDto;
			}
			else
				await DialogService.ShowMessageBoxAsync("Hiba", "Nem sikerült a mérést elindítani!", MessageBoxRenderStyle.Danger);

			StateHasChanged();
		}

		private async Task OnMeasuringAuditorClick()
		{
			// Approval needs a revisor, a measured order not already complete and a confirmed
			// dialog; the dialog is reached only when the earlier checks pass.
			if (SelectedOrder != null && LoggedInModel.IsRevisor && SelectedOrder.IsMeasured && SelectedOrder.OrderStatus != OrderStatus.Complete
				&& await DialogService.ShowConfirmBoxAsync("Megerősítés", "Biztoan jóváhagyja a rendelést? Jóváhagyás után a mérések nem módosíthatóak!", MessageBoxRenderStyle.Info) == true)
			{
				var orderDto = await DraleLixSignalRClient.SetOrderStatusToComplete(SelectedOrder.Id, LoggedInModel.CustomerDto.Id);
				if (orderDto != null)
				{
					PrepareOrderItemDtos(orderDto);
					SelectedDayOrders?.UpdateCollection(orderDto);
					SelectedOrder = orderDto;
				}
				else
					await DialogService.ShowMessageBoxAsync("Hiba", "Rendelés jóváhagyása sikertelen volt, ellenőrizze a mérés adatait!", MessageBoxRenderStyle.Danger);

				StateHasChanged();
			}
		}

		/// <summary>
		/// Sets the back-links from items to their order and from pallets to their item, and gives
		/// each item with no pallets one new row, so item pallet lists are never empty afterwards.
		/// </summary>
		private void PrepareOrderItemDtos(OrderDto orderDto)
		{
			foreach (var orderItemDto in orderDto.OrderItemDtos)
			{
				orderItemDto.OrderDto = orderDto;
				if (orderItemDto.OrderItemPallets.Count == 0)
				{
					orderItemDto.OrderItemPallets.Add(MeasurementService.CreateNewOrderItemPallet(orderItemDto, LoggedInModel.CustomerDto));
				}
				else
				{
					foreach (var orderItemPallet in orderItemDto.OrderItemPallets)
						orderItemPallet.OrderItemDto = orderItemDto;
				}
			}
		}

		/// <summary>
		/// Copies generic attributes by order Id from source orders into matching destination
		/// orders; sources with no attributes are left out, so destinations matching them keep
		/// theirs. ToDictionary throws if two such source orders share an Id.
		/// </summary>
		private static void RefreshOrderGenericAttributes(List<OrderDto> srcOrderDtos, List<OrderDto> destOrderDtos)
		{
			var srcGenericAttbuteDict = srcOrderDtos
					.Where(o => o.GenericAttributes.Count > 0)
					.ToDictionary(k => k.Id, v => v.GenericAttributes);

			foreach (var destOrderDto in destOrderDtos)
				if(srcGenericAttbuteDict.TryGetValue(destOrderDto.Id, out var srcGenericAttributes))
					destOrderDto.GenericAttributes.UpdateBaseEntityCollection(srcGenericAttributes);
		}

		private async Task NavigateToMeasuringTab(OrderDto order)
		{
			// The loading panel is shown first and hidden by ApplyMeasuringAccessAsync, which runs
			// last, after the status refresh and the tab switch.
			LoadingPanelVisible = true;
			SelectedOrder = order;
			await RefreshOrderStatusFromDbAsync(order);
			_activeTab = MeasuringTab.Measuring;
			await ApplyMeasuringAccessAsync(order);
		}

		private async Task RefreshOrderStatusFromDbAsync(OrderDto order)
		{
			// Only the status and generic attributes are refreshed onto the given instance; when
			// the server returns null the order is left unchanged.
			var freshOrder = await DraleLixSignalRClient.GetOrderDtoById(order.Id);
			if (freshOrder == null) return;

			order.OrderStatus = freshOrder.OrderStatus;
			order.GenericAttributes.UpdateBaseEntityCollection(freshOrder.GenericAttributes);
		}

		private async Task ApplyMeasuringAccessAsync(OrderDto? order)
		{
			// A null order gets no access and no message; the info box appears only when a real
			// order is inaccessible, after the page has re-rendered with the loading panel hidden.
			HasMeasuringAccess = order?.HasMeasuringAccess(LoggedInModel.CustomerDto?.Id, LoggedInModel.IsRevisor) ?? false;
			LoadingPanelVisible = false;
			StateHasChanged();
			if (!HasMeasuringAccess && order != null)
				await DialogService.ShowMessageBoxAsync("Információ", "A mérés már folyamatban, válasszon másik rendelést!", MessageBoxRenderStyle.Info);
		}

		public void Dispose()
		{
			// Removes the handler added in OnInitializedAsync so the client no longer calls into
			// this component after disposal.
			DraleLixSignalRClient.OnMessageReceived -= SignalRClientOnMessageReceived;
		}
	}
}
