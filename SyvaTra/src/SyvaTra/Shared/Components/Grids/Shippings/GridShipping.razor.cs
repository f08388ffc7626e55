/*
 * Hosts a shipping grid, reachable through Grid, together with the partner list it needs, and
 * tracks focus and tab state. On initialization it builds a logger from the injected log writers.
 * For a master grid only, it then loads partners over SignalR. When focus changes, any pending
 * edit of an existing row is saved before the new row index is recorded.
 */
using TaldeLix.Blazor.Components.Components.Grids;
using TaldeLix.Core.Extensions;
using TaldeLix.Core.Helpers;
using TaldeLix.Core.Loggers;
using TaldeLix.Core.Serializers.Jsons;
using TaldeLix.Utils.Extensions;
using DevExpress.Blazor;
using DraleLix.Common.Dtos;
using DraleLix.Common.Entities;
using DraleLix.Common.Models;
using SyvaTra.Shared.Databases;
using SyvaTra.Shared.Extensions;
using SyvaTra.Shared.Services.Loggers;
using SyvaTra.Shared.Services.SignalRs;
using Microsoft.AspNetCore.Components;

namespace SyvaTra.Shared.Components.Grids.Shippings
{
    public partial class GridShipping : ComponentBase
    {
        private string GridSearchText = "";
        private LoggerClient<GridShipping> _logger = null!;

        [Inject] public required DatabaseClient Database { get; set; }
        [Inject] private DraleLixSignalRClient DraleLixSignalRClient { get; set; } = null!;
        [Inject] private IEnumerable<IAcLogWriterClientBase> LogWriters { get; set; } = null!;

        [Parameter] public bool IsMasterGrid { get; set; }
        [Parameter] public AcObservableCollection<Partner>? Partners { get; set; }
        [Parameter] public AcObservableCollection<Shipping>? Shippings { get; set; }

        private bool EditItemsEnabled { get; set; }
        private int FocusedRowVisibleIndex { get; set; }
        public GridShippingBase Grid { get; set; } = null!;

        private const string ExportFileName = "ExportResult";

        /// <summary>
        /// Detail grids get the hide-toolbar CSS class, while master grids get no extra class.
        /// </summary>
        private string GridCss => IsMasterGrid ? string.Empty : "hide-toolbar";

        protected override async Task OnInitializedAsync()
        {
            _logger = new LoggerClient<GridShipping>(LogWriters.ToArray());

            await ReloadDataFromDb();
        }

        private async Task ReloadDataFromDb(bool forceReload = false)
        {
            // Detail grids return at once and fetch nothing.
            if (!IsMasterGrid) return;

            // Partner loading runs under the semaphore obtained for Partner, so callers using that
            // semaphore do not load or replace the list at the same time.
            using (await ObjectLock.GetSemaphore<Partner>().UseWaitAsync())
            {
                if (Partners == null)
                {
                    // A missing list is created from the server reply. An empty list, or any list
                    // on a forced reload, is replaced in place, so holders of the collection keep
                    // the same instance. A null reply becomes an empty list.
                    Partners = new(await DraleLixSignalRClient.GetPartners() ?? []);
                }
                else if (Partners.Count == 0 | forceReload)
                {
                    Partners.Replace(await DraleLixSignalRClient.GetPartners() ?? []);
                }
            }

            // Without a grid reference there is nothing to reload yet.
            if (Grid == null) return;

            using (await ObjectLock.GetSemaphore<Shipping>().UseWaitAsync())
            {
                // Only a forced reload refetches the grid's data source, and it does so under the
                // Shipping semaphore. The grid refresh follows after that lock is released.
                if (forceReload) await Grid.ReloadDataSourceAsync();
            }
            if (forceReload) Grid.Reload();
        }

        private async Task Grid_FocusedRowChanged(GridFocusedRowChangedEventArgs args)
        {
            if (Grid is null) return;

            // A pending edit of an existing row is saved before focus moves. A new row that is
            // being edited is left unsaved.
            if (Grid.IsEditing() && !Grid.IsEditingNewRow())
                await Grid.SaveChangesAsync();

            FocusedRowVisibleIndex = args.VisibleIndex;
            // Focusing any row enables item editing. This method never sets the flag back to
            // false.
            EditItemsEnabled = true;
        }

        private int _activeTabIndex;
        protected async Task OnActiveTabChanged(int activeTabIndex)
        {
            // Only records the index. Nothing is awaited, so the task completes synchronously.
            _activeTabIndex = activeTabIndex;
        }
    }
}
