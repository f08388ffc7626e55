/*
 * Shows shipping documents in a grid. The grid is the master list when no parent item is given,
 * and a detail view under a shipping or partner otherwise. On initialization it builds a logger,
 * makes a per-customer storage key and loads partners and shippings through the SignalR client,
 * each under its own type semaphore. An uploaded file is sent to the server as text, and the
 * shipping documents of the partners it returns are added to the grid's collection. Closing the
 * toolbar window starts a forced reload that refreshes the grid's data source.
 */
using TaldeLix.Blazor.Components.Components.Grids;
using TaldeLix.Services.SignalRs;
using TaldeLix.Utils.Extensions;
using DevExpress.Blazor;
using DraleLix.Common.Entities;
using DraleLix.Common.Enums;
using SyvaTra.Shared.Databases;
using SyvaTra.Shared.Extensions;
using SyvaTra.Shared.Services.Loggers;
using SyvaTra.Shared.Services.SignalRs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Mango.Nop.Core;
using System.Linq;
using System.Security.AccessControl;
using TaldeLix.Core.Helpers;

namespace SyvaTra.Shared.Components;

public partial class GridShippingDocument : ComponentBase
{
    [Inject] public required DatabaseClient Database { get; set; }
    [Inject] public required DraleLix.Common.Models.LoggedInModel LoggedInModel { get; set; }
    [Inject] private DraleLixSignalRClient DraleLixSignalRClient { get; set; } = null!;
    [Inject] private IEnumerable<TaldeLix.Core.Loggers.IAcLogWriterClientBase> LogWriters { get; set; } = null!;
    
    [Parameter] public AcObservableCollection<DraleLix.Common.Entities.Shipping>? Shippings { get; set; }
    [Parameter] public AcObservableCollection<DraleLix.Common.Entities.Partner>? Partners { get; set; }
    [Parameter] public AcObservableCollection<DraleLix.Common.Entities.ShippingDocument>? ShippingDocuments { get; set; }
    [Parameter] public Func<List<Partner>, Task>? OnUploadedFileParsed { get; set; }
    [Parameter] public TaldeLix.Core.Interfaces.IId<int>? ParentDataItem { get; set; }
    
    /// <summary>
    /// Any non-null parent makes this a detail grid, and ReloadDataFromDb then returns before
    /// touching the grid itself.
    /// </summary>
    public bool IsMasterGrid => ParentDataItem == null;
    
    public bool ParentDataItemIsShipping => ParentDataItem is Shipping;
    public bool ParentDataItemIsPartner => ParentDataItem is Partner;

    private const string ExportFileName = "ExportResult";

    private MgGridToolbarTemplate? toolbar;
    private DxWindow windowRef = null!;
    private bool windowVisible;
    private LoggerClient<GridShippingDocument> _logger = null!;
    
    /// <summary>
    /// Only a prefix: OnInitializedAsync appends the customer id, so customer 42 gets
    /// "GridShippingDocument_42".
    /// </summary>
    string _localStorageKey = "GridShippingDocument_";
    string GridCss => IsMasterGrid ? string.Empty : "hide-toolbar";
    private string GridSearchText = "";

    private int FocusedRowVisibleIndex { get; set; }
    private bool EditItemsEnabled { get; set; } = true;

    public SyvaTra.Shared.Components.Grids.ShippingDocuments.GridShippingDocumentBase Grid { get; set; } = null!;
    

    protected override async Task OnInitializedAsync()
    {
        _logger = new SyvaTra.Shared.Services.Loggers.LoggerClient<GridShippingDocument>([.. LogWriters]);
        _localStorageKey += LoggedInModel.CustomerDto.Id.ToString();

        await ReloadDataFromDb();
    }


    
    /// <summary>
    /// Loads partners, then shippings, but skips the type the parent item already is. A null
    /// collection is created; an empty one, or any one when forceReload is set, is refilled from
    /// the server. For example, a detail grid under a Shipping with null Shippings fetches
    /// partners, then sets Shippings to a one-item collection holding the parent.
    /// </summary>
    private async Task ReloadDataFromDb(bool forceReload = false)
    {
        if (!ParentDataItemIsPartner)
        {
            using (await ObjectLock.GetSemaphore<Partner>().UseWaitAsync())
            {
                if (Partners == null) //null van 
                {
                    var data = await DraleLixSignalRClient.GetPartners();
                    Partners = new(data ?? []);
                }
                else if (Partners.Count == 0 || forceReload) //Üres van vagy újra kell letölteni
                {
                    var data = await DraleLixSignalRClient.GetPartners();
                    // Refilling in place keeps the same collection instance, so any other holder
                    // of that reference sees the new items.
                    Partners.Replace(data ?? []);
                }
            }
        }

        if (!ParentDataItemIsShipping)
        {
            using (await ObjectLock.GetSemaphore<Shipping>().UseWaitAsync())
            {
                if (Shippings == null) //null van 
                {
                    var data = await DraleLixSignalRClient.GetShippings();
                    Shippings = new(data ?? []);
                }
                else if (Shippings.Count == 0 || forceReload) //Üres van vagy újra kell letölteni
                {
                    var data = await DraleLixSignalRClient.GetShippings();
                    Shippings.Replace(data ?? []);
                }
            }
        }

        // A detail grid has no data source of its own to reload, so it only fills a missing
        // collection with its parent and stops.
        if (!IsMasterGrid)
        {
            if (Shippings == null && ParentDataItem is Shipping parentShipping)
                Shippings = [parentShipping];

            if (Partners == null && ParentDataItem is Partner parentPartner)
                Partners = [parentPartner];

            return;
        }

        // Grid stays null until it is assigned, so a call made before that skips the data-source
        // reload.
        if (Grid == null) return;

        // The data-source reload runs under the ShippingDocument semaphore, so it waits while
        // another holder of that lock is busy.
        using (await ObjectLock.GetSemaphore<ShippingDocument>().UseWaitAsync())
        {
            if (forceReload)
                await Grid!.ReloadDataSourceAsync();
        }

        //ez frissíti az adatok a griden
        if (forceReload) 
            Grid.Reload();
    }
    

    private async Task OnFileUploaded(byte[] arg)
    {
        // Decodes the whole byte array as UTF-8 text before sending it with the customer id.
        var fileContentString = System.Text.Encoding.UTF8.GetString(arg, 0, arg.Length);
        var parsedPartners = await DraleLixSignalRClient.ProcessAndSaveFullShippingJson(fileContentString, LoggedInModel.CustomerDto.Id);

        // A partner with no ShippingDocuments adds nothing, and nothing is added when the server
        // returns null.
        if (parsedPartners != null)
            foreach (var shippingDocument in parsedPartners.SelectMany(partner => partner.ShippingDocuments ?? []))
                ShippingDocuments!.Add(shippingDocument);
        Grid.Reload();

        if (OnUploadedFileParsed != null)
            await OnUploadedFileParsed(parsedPartners!);
    }
    

    
    /// <summary>
    /// Saves edits to an existing row before the focus moves, but leaves a new row that is still
    /// being entered.
    /// </summary>
    async Task Grid_FocusedRowChanged(GridFocusedRowChangedEventArgs args)
    {
        //ha van szerkesztés alatt grid, akkor mentsük el
        if (Grid != null && Grid.IsEditing() && !Grid.IsEditingNewRow())
            await Grid.SaveChangesAsync();

        if (toolbar is not null && args.DataItem is ShippingDocument shippingDocument)
        {
            // Delete is enabled only when the document has no items or every item is still in
            // NotStarted measuring status.
            toolbar.EnableDelete = shippingDocument.ShippingItems == null || shippingDocument.ShippingItems.All(x => x.MeasuringStatus == MeasuringStatus.NotStarted);
        }
        
        // Keeps the focused row's visible index and turns editing of items back on.
        FocusedRowVisibleIndex = args.VisibleIndex;
        EditItemsEnabled = true;
    }

    /// <summary>
    /// A tab váltásakor itt kezeljük
    /// </summary>
    /// <param name="activeTabIndex">Tab váltáskor a változó a tab indexe.</param>
    protected async Task OnActiveTabChanged(int activeTabIndex)
    {
        _activeTabIndex = activeTabIndex;
    }

    private int _activeTabIndex;
    /// <summary>
    /// Shows the toolbar window or closes it, depending on windowVisible.
    /// </summary>
    private async Task Callback(ToolbarItemClickEventArgs obj)
    {
        if (windowVisible)
        {
            await windowRef.CloseAsync();
        }
        else
        {
            await windowRef.ShowAsync();

        }
    }
    private void Callback2(WindowClosingEventArgs obj)
    {
        // The forced reload is started but not awaited, so the window closes without waiting for
        // the server calls.
        ReloadDataFromDb(true).Forget();
    }
}
