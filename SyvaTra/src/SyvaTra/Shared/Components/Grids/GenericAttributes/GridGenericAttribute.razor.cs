/*
 * Code-behind for a DevExpress Blazor grid of generic attribute DTOs. With no parent item it acts
 * as a master grid; under a parent it acts as a detail grid with its toolbar hidden.
 * Initialization builds a logger from the injected writers, then runs the reload step. When focus
 * moves, pending edits to existing rows are committed first.
 */
using TaldeLix.Core.Helpers;
using TaldeLix.Core.Interfaces;
using DevExpress.Blazor;
using DraleLix.Common.Dtos;
using SyvaTra.Shared.Databases;
using SyvaTra.Shared.Services.Loggers;
using SyvaTra.Shared.Services.SignalRs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace SyvaTra.Shared.Components.Grids.GenericAttributes
{
	public partial class GridGenericAttribute : ComponentBase
	{
		const string ExportFileName = "ExportResult";
		
		[Inject] private DraleLixSignalRClient DraleLixSignalRClient { get; init; } = default!;
		[Inject] public required DatabaseClient Database { get; set; }
		[Inject] private IEnumerable<TaldeLix.Core.Loggers.IAcLogWriterClientBase> LogWriters { get; init; } = default!;

		[Parameter] public AcObservableCollection<GenericAttributeDto>? GenericAttributes { get; set; }
		[Parameter] public IId<int>? ParentDataItem { get; set; }
		
		/// <summary>
		/// A null parent makes this the master grid. Detail grids skip reloading and get the
		/// hide-toolbar CSS class.
		/// </summary>
		public bool IsMasterGrid => ParentDataItem == null;
		private bool EditItemsEnabled { get; set; } = false;
		private int FocusedRowVisibleIndex { get; set; } /* iterating starts from 0 */

		public GridGenericAttributeBase? Grid { get; set; }

		string GridSearchText = "";
		LoggerClient<GridGenericAttribute> _logger = null!;
		
		string GridCss => IsMasterGrid ? string.Empty : "hide-toolbar";
		
		protected override async Task OnInitializedAsync()
		{
			// This is built here rather than in a field initializer because injected LogWriters
			// are only set after construction.
			_logger = new LoggerClient<GridGenericAttribute>(LogWriters.ToArray());

			await ReloadDataFromDb();
		}

		private async Task ReloadDataFromDb(bool forceReload = false)
		{
			// Detail grids return at once. A master grid reloads only when forceReload is true, so
			// the default call from OnInitializedAsync leaves the grid untouched.
			if (!IsMasterGrid) return;

			if (forceReload)
			{
				if (Grid != null) Grid?.Reload();
			}
		}

		private async Task Grid_FocusedRowChanged(GridFocusedRowChangedEventArgs args)
		{
			if (Grid is null)
			{
				return;
			}

			// Edits to an existing row are saved before focus moves. A new row still being
			// inserted stays in edit mode.
			if (Grid.IsEditing() && !Grid.IsEditingNewRow())
			{
				await Grid.SaveChangesAsync();
			}

			FocusedRowVisibleIndex = args.VisibleIndex;
			EditItemsEnabled = true;
		}
	}
}
