/*
 * Code-behind for a DevExpress grid of Shipping records: if the parent passes no list, one is
 * fetched through the SignalR client at initialization. Toolbar handlers act on the grid reference
 * and the focused row index to add, edit or delete rows, show the column chooser, or export the
 * grid. Tab changes store the active index.
 */
using DevExpress.Blazor;
using DraleLix.Common.Entities;
using DraleLix.Common.Interfaces;
using SyvaTra.Shared.Services.SignalRs;
using Microsoft.AspNetCore.Components;

namespace SyvaTra.Shared.Components;

public partial class GridShipping : ComponentBase
{
		#region Parameters
		[Parameter] public bool IsMasterGrid { get; set; } = false;
		[Parameter] public List<Shipping>? Shippings { get; set; }
		#endregion

		[Inject] private DraleLixSignalRClient DraleLixSignalRClient { get; set; } = null!;
		private bool EditItemsEnabled { get; set; } = false;
		/// <summary>
		/// A visible index counts rows in the current view, so edit and delete act on the row at
		/// that position; it starts at the first row.
		/// </summary>
		private int FocusedRowVisibleIndex { get; set; } = 0;
		private string GridSearchText = "";
		/// <summary>
		/// Set through the component reference after rendering; the toolbar handlers depend on it.
		/// </summary>
		private IGrid Grid { get; set; } = null!;
		private const string ExportFileName = "ExportResult";

		#region Lifecycle Methods
		protected override async Task OnInitializedAsync()
		{
			// Only a null parameter triggers a fetch, so an empty list from the parent is kept as
			// it is; a null reply becomes an empty list.
			if (Shippings == null) Shippings = (await DraleLixSignalRClient.GetShippings()) ?? [];
		}
		#endregion

		#region Grid Item Methods
		private async Task Grid_DataItemDeleting(GridDataItemDeletingEventArgs e)
		{
		}

		private async Task Grid_EditModelSaving(GridEditModelSavingEventArgs e)
		{
		}
		#endregion

		#region Toolbar Events
		private async Task NewItem_Click() => await Grid.StartEditNewRowAsync();

		private async Task EditItem_Click() => await Grid.StartEditRowAsync(FocusedRowVisibleIndex);

		private void DeleteItem_Click() => Grid.ShowRowDeleteConfirmation(FocusedRowVisibleIndex);

		private void ColumnChooserItem_Click(ToolbarItemClickEventArgs e) => Grid.ShowColumnChooser();

		/// <summary>
		/// All four export handlers share one file name and differ only in format.
		/// </summary>
		private async Task ExportXlsxItem_Click() => await Grid.ExportToXlsxAsync(ExportFileName);

		private async Task ExportXlsItem_Click() => await Grid.ExportToXlsAsync(ExportFileName);

		private async Task ExportCsvItem_Click() => await Grid.ExportToCsvAsync(ExportFileName);

		private async Task ExportPdfItem_Click() => await Grid.ExportToPdfAsync(ExportFileName);
		#endregion

		private int _activeTabIndex = 0;
		protected async Task OnActiveTabChanged(int activeTabIndex)
		{
			_activeTabIndex = activeTabIndex;
		}
}
