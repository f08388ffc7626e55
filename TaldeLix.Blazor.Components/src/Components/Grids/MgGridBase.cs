/*
 * Shows a grid whose rows come from a SignalR-backed data source and writes user edits back
 * through it. OnInitializedAsync builds the data source from the client, the CRUD message tags and
 * the context ids, binds the grid to the data source's inner list and subscribes to its load,
 * item-change and sync events. Each of those events re-binds or re-renders the grid. On first
 * parameter set, the base grid's delete, save, edit and focus callbacks are routed to private
 * handlers, which assign ids, fill the parent key, raise the public OnGrid* callbacks and then
 * call the data source. The grid cascades itself to nested grids, which find the info panel
 * through their own wrapper or the root grid. Layouts are kept in browser localStorage under keys
 * built from the layout name, the parent row type and a user id.
 */
using System.ComponentModel;
using System.Reflection;
using System.Text.Json;
using TaldeLix.Core;
using TaldeLix.Core.Helpers;
using TaldeLix.Core.Interfaces;
using TaldeLix.Core.Loggers;
using TaldeLix.Services.Server.SignalRs;
using TaldeLix.Services.SignalRs;
using TaldeLix.Utils.Extensions;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using TaldeLix.Core.Enums;

namespace TaldeLix.Blazor.Components.Components.Grids;

/// <summary>
/// TSignalRDataSource is created through Activator in OnInitializedAsync, so it must have a
/// constructor taking the client, the tags and the context ids. TId is a struct, so its default
/// value (0 or an empty Guid) marks an item that has no id yet.
/// </summary>
public abstract class MgGridBase<TSignalRDataSource, TDataItem, TId, TLoggerClient>
    : DxGrid, IMgGridBase, IAsyncDisposable
    where TSignalRDataSource : AcSignalRDataSource<TDataItem, TId, AcObservableCollection<TDataItem>>
    where TDataItem : class, IId<TId>
    where TId : struct
    where TLoggerClient : AcLoggerBase
{
    /// <summary>
    /// Reads false until OnInitializedAsync has created the data source.
    /// </summary>
    public bool IsSyncing => _dataSource?.IsSyncing ?? false;

    /// <summary>
    /// Becomes New or Edit in OnCustomizeEditModel and goes back to None on save or cancel.
    /// OnCustomizeElement uses it to highlight the focused row, and OnFocusedRowChanged uses it to
    /// decide whether to clear the info panel's edit mode.
    /// </summary>
    public MgGridEditState GridEditState { get; private set; } = MgGridEditState.None;
    /// <summary>
    /// Guards for the one-time setup in OnParametersSet and SetParametersAsyncCore, which run on
    /// every parameter update.
    /// </summary>
    protected bool IsFirstInitializeParameters; // = false;
    protected bool IsFirstInitializeParameterCore; // = false;
    private readonly EqualityComparer<TId> _equalityComparerId = EqualityComparer<TId>.Default;
    /// <summary>
    /// SetNewId uses this converter to turn a newly made Guid or int into the TId type.
    /// </summary>
    private readonly TypeConverter _typeConverterId = TypeDescriptor.GetConverter(typeof(TId));

    private bool _isDisposed;
    /// <summary>
    /// Null until OnInitializedAsync; most public data methods dereference it, so they are only
    /// usable after initialization.
    /// </summary>
    private TSignalRDataSource _dataSource;
    /// <summary>
    /// Looked up from KeyFieldNameToParentId the first time a new row is edited, then reused.
    /// </summary>
    protected PropertyInfo KeyFieldPropertyInfoToParent;

    /// <summary>
    /// Filled by the CascadingValue that an enclosing grid of this type renders in BuildRenderTree;
    /// null for a top-level grid.
    /// </summary>
    [CascadingParameter] public IMgGridBase ParentGrid { get; set; }

    /// <summary>
    /// Visszaadja a grid hierarchia gyökerét (legfelső szintű gridet).
    /// </summary>
    public IMgGridBase GetRootGrid()
    {
        // Follows ParentGrid links upward; a grid with no parent returns itself.
        IMgGridBase current = this;
        while (current.ParentGrid != null)
            current = current.ParentGrid;
        return current;
    }

    /// <summary>
    /// Example: with the key "GridOrder_Master_AutoSave_0" this gives
    /// "GridOrder_Master_UserSave_0".
    /// </summary>
    private string UserLayoutStorageKey => AutomaticLayoutStorageKey.Replace("_AutoSave_", "_UserSave_");

    public string AutomaticLayoutStorageKey
    {
        get
        {
            // Detail grids use the runtime type name of their parent row, so grids under different
            // parent types keep separate layouts.
            var dataItemName = IsMasterGrid ? "Master" : ParentDataItem.GetType().Name;
            return $"{AutoSaveLayoutName}_{dataItemName}_AutoSave_{GetLayoutUserId()}";
        }
    }


    private string _gridLogName;
    private System.Guid _gridRenderKey = System.Guid.NewGuid();

    /// <summary>
    /// Wraps the whole grid in a CascadingValue of this instance, which is how nested grids get
    /// ParentGrid and reach the root grid.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var seq = 0;
        builder.OpenComponent<CascadingValue<IMgGridBase>>(seq++);
        builder.AddAttribute(seq++, "Value", this);
        builder.AddAttribute(seq++, "ChildContent", (RenderFragment)(contentBuilder =>
        {
            // The overlay is drawn here only for a grid without a wrapper; when a wrapper exists,
            // fullscreen is handled by the wrapper through ToggleFullscreen.
            if (_isStandaloneFullscreen && GridWrapper == null)
            {
                contentBuilder.OpenElement(0, "div");
                contentBuilder.AddAttribute(1, "class", "mg-fullscreen-overlay");
                // Keying the element with _gridRenderKey lets ForceRenderAsync swap the key so
                // that Blazor discards and rebuilds the grid subtree.
                contentBuilder.SetKey(_gridRenderKey);
                contentBuilder.OpenElement(2, "div");
                contentBuilder.AddAttribute(3, "class", "mg-fullscreen-header");
                contentBuilder.OpenElement(4, "span");
                contentBuilder.AddAttribute(5, "class", "mg-fullscreen-title");
                contentBuilder.AddContent(6, Caption);
                contentBuilder.CloseElement();
                contentBuilder.OpenElement(7, "button");
                contentBuilder.AddAttribute(8, "type", "button");
                contentBuilder.AddAttribute(9, "class", "btn-close btn-close-white");
                contentBuilder.AddAttribute(10, "aria-label", "Close");
                // The close button only clears the standalone flag; the next render draws the
                // plain branch again.
                contentBuilder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    _isStandaloneFullscreen = false;
                    InvokeAsync(StateHasChanged);
                }));
                contentBuilder.CloseElement();
                contentBuilder.CloseElement();
                contentBuilder.OpenElement(12, "div");
                contentBuilder.AddAttribute(13, "class", "mg-fullscreen-body");
                base.BuildRenderTree(contentBuilder);
                contentBuilder.CloseElement();
                contentBuilder.CloseElement();
            }
            else
            {
                contentBuilder.OpenElement(0, "div");
                contentBuilder.SetKey(_gridRenderKey);
                // display: contents keeps the keyed wrapper element from affecting the page
                // layout.
                contentBuilder.AddAttribute(1, "style", "display: contents;");
                base.BuildRenderTree(contentBuilder);
                contentBuilder.CloseElement();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Holds the collection given through DataSource. A list that is not an AcObservableCollection
    /// becomes null here and is then ignored.
    /// </summary>
    private AcObservableCollection<TDataItem>? _dataSourceParam;

    protected bool HasIdValue(TDataItem dataItem) => HasIdValue(dataItem.Id);

    /// <summary>
    /// An id equal to default(TId) counts as not yet assigned.
    /// </summary>
    protected bool HasIdValue(TId id) => !_equalityComparerId.Equals(id, default);

    protected bool IdEquals(TId id1, TId id2) => _equalityComparerId.Equals(id1, id2);



    [Inject] protected IJSRuntime JSRuntime { get; set; } = null!;

    /// <summary>
    /// Also shown as the title in the standalone fullscreen header.
    /// </summary>
    [Parameter] public string Caption { get; set; } = typeof(TDataItem).Name;

    [Parameter] public TLoggerClient Logger { get; set; } = null!;
    [Parameter] public string GridName { get; set; }
    /// <summary>
    /// A null value makes this a master grid; otherwise new rows get its Id in the
    /// KeyFieldNameToParentId property.
    /// </summary>
    [Parameter] public IId<TId>? ParentDataItem { get; set; }
    [Parameter] public string KeyFieldNameToParentId { get; set; }

    /// <summary>
    /// Passed as is to the data source constructor.
    /// </summary>
    [Parameter] public object[]? ContextIds { get; set; }

    public bool IsMasterGrid => ParentDataItem == null;

    [Parameter] public string AutoSaveLayoutName { get; set; } = null!;


    /// <summary>
    /// When present, the wrapper provides the info panel and handles fullscreen, and the grid
    /// registers itself with it in OnParametersSet.
    /// </summary>
    [CascadingParameter] public MgGridWithInfoPanel? GridWrapper { get; set; }

    // InfoPanel lekérése: saját wrapperből, vagy root grid hierarchiájából
    public IInfoPanelBase? InfoPanelInstance
    {
        // The root grid's own lookup finds root == this and stops at its wrapper, so the walk
        // never recurses further than one step.
        get
        {
            if (GridWrapper?.InfoPanelInstance != null)
                return GridWrapper.InfoPanelInstance;

            var root = GetRootGrid();
            return root != this ? root.InfoPanelInstance : null;
        }
    }

    private string? _filterText;
    [Parameter]
    public string FilterText
    {
        get => _filterText;
        // Before initialization the value is only stored and is handed to the data source in
        // OnInitializedAsync. Afterwards, a changed value starts a reload that is not awaited.
        set
        {
            _filterText = value;

            if (_dataSource != null && _dataSource.FilterText != value)
            {
                _dataSource.FilterText = value;
                TaskHelper.Forget(ReloadDataSourceAsync());
            }
        }
    }


    /// <summary>
    /// Required: OnInitializedAsync throws when it is missing.
    /// </summary>
    [Parameter] public AcSignalRClientBase SignalRClient { get; set; }

    /// <summary>
    /// These five tags are bundled into SignalRCrudTags for the data source.
    /// </summary>
    [Parameter] public int GetAllMessageTag { get; set; }
    [Parameter] public int GetItemMessageTag { get; set; }
    [Parameter] public int AddMessageTag { get; set; }
    [Parameter] public int UpdateMessageTag { get; set; }
    [Parameter] public int RemoveMessageTag { get; set; }


    /// <summary>
    /// These protected members share names with the base grid's callbacks, which is why
    /// SetParametersAsyncCore assigns through base. to reach the grid's own ones.
    /// </summary>
    protected EventCallback<GridDataItemDeletingEventArgs> DataItemDeleting { get; set; }

    /// <summary>
    /// The handlers raise these public callbacks before acting, so consumers subscribe here rather
    /// than to the base grid's callbacks.
    /// </summary>
    [Parameter] public EventCallback<GridDataItemDeletingEventArgs> OnGridItemDeleting { get; set; }

    protected EventCallback<GridEditModelSavingEventArgs> EditModelSaving { get; set; }
    [Parameter] public EventCallback<GridEditModelSavingEventArgs> OnGridEditModelSaving { get; set; }

    protected EventCallback<GridEditStartEventArgs> EditStart { get; set; }
    [Parameter] public EventCallback<GridEditStartEventArgs> OnGridEditStart { get; set; }

    protected EventCallback<GridCustomizeEditModelEventArgs> CustomizeEditModel { get; set; }
    [Parameter] public EventCallback<GridCustomizeEditModelEventArgs> OnGridCustomizeEditModel { get; set; }

    protected EventCallback<GridFocusedRowChangedEventArgs> FocusedRowChanged { get; set; }
    [Parameter] public EventCallback<GridFocusedRowChangedEventArgs> OnGridFocusedRowChanged { get; set; }

    /// <summary>
    /// Raised with the data source after every completed load.
    /// </summary>
    [Parameter] public EventCallback<IList<TDataItem>> OnDataSourceChanged { get; set; }

    [Parameter] public EventCallback<GridDataItemChangingEventArgs<TDataItem>> OnGridItemChanging { get; set; }
    /// <summary>
    /// A handler can set CancelStateChangeInvoke to stop the grid from re-rendering for that
    /// change.
    /// </summary>
    [Parameter] public EventCallback<GridDataItemChangedEventArgs<TDataItem>> OnGridItemChanged { get; set; }

    /// <summary>
    /// Reading this after Data was set directly, before a data source exists, logs and throws.
    /// Otherwise it returns the data source itself. Setting it before initialization only stores
    /// the list for the first-render load; afterwards it swaps the working list in place.
    /// </summary>
    [Parameter]
    [DefaultValue(null)]
    public IList<TDataItem> DataSource
    {
        get
        {
            if (_dataSource == null && base.Data != null)
            {
                Logger.Error($"{_gridLogName} Use the DataSource parameter instead of Data!");
                throw new NullReferenceException($"{_gridLogName} Use the DataSource parameter instead of Data!");
            }

            return _dataSource!;
        }
        set
        {
            _dataSourceParam = value as AcObservableCollection<TDataItem>;

            if (_dataSource != null) SetWorkingReferenceList(_dataSourceParam);
        }
    }

    private void SetWorkingReferenceList(AcObservableCollection<TDataItem>? referenceList)
    {
        // Like the data source, no list keeps the current one: the grid goes on showing its rows.
        if (referenceList == null) return;
        // The data source and the grid's Data are pointed at the same list, so the data source's
        // changes show in the grid.
        _dataSource?.SetWorkingReferenceList(referenceList);
        SetGridData(referenceList);
    }

    /// <summary>
    /// Beállítja a grid Data property-jét.
    /// Dispose után nem csinál semmit.
    /// </summary>
    public void SetGridData(object? data)
    {
        // Once disposed, the grid's data is left as is.
        if (_isDisposed)
            return;

        // A reference check makes re-binding the same list a no-op, so repeated load events do not
        // reset the grid.
        if (base.Data == data)
            return;

        // BeginUpdate/EndUpdate batch the change into a single grid update.
        BeginUpdate();
        base.Data = data;
        EndUpdate();
    }

    /// <summary>
    /// Checks its dependencies, builds the data source and binds the grid to the data source's
    /// inner list before any load. Loads then fill the list the grid already shows.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (Logger == null)
            throw new NullReferenceException($"[{GetType().Name}] Logger == null");

        if (SignalRClient == null)
        {
            Logger.Error($"[{GetType().Name}] SignalRClient == null");
            throw new NullReferenceException($"[{GetType().Name}] SignalRClient == null");
        }

        var tags = new SignalRCrudTags(GetAllMessageTag, GetItemMessageTag, AddMessageTag, UpdateMessageTag, RemoveMessageTag);
        _dataSource = (TSignalRDataSource)Activator.CreateInstance(typeof(TSignalRDataSource), SignalRClient, tags, ContextIds)!;
        // The filter is applied before any load starts, so the first load already uses it.
        _dataSource.FilterText = FilterText;

        SetGridData(_dataSource.GetReferenceInnerList());

        // These three subscriptions are removed in DisposeAsync.
        _dataSource.OnDataSourceLoaded += OnDataSourceLoaded;
        _dataSource.OnDataSourceItemChanged += OnDataSourceItemChanged;
        _dataSource.OnSyncingStateChanged += OnDataSourceSyncingStateChanged;

        await base.OnInitializedAsync();
    }

    /// <summary>
    /// Only re-renders, so bindings to IsSyncing update.
    /// </summary>
    private void OnDataSourceSyncingStateChanged(bool isSyncing)
    {
        if (_isDisposed) return;
        InvokeAsync(StateHasChanged);
    }

    private async Task OnDataSourceItemChanged(ItemChangedEventArgs<TDataItem> args)
    {
        // Changes in the None or Unchanged state are ignored, so no callback or render happens for
        // them.
        if (_isDisposed || args.TrackingState is TrackingState.None or TrackingState.Unchanged)
            return;

        Logger.Debug($"{_gridLogName} OnDataSourceItemChanged; trackingState: {args.TrackingState}");

        var itemChangedEventArgs = new GridDataItemChangedEventArgs<TDataItem>(this, args.Item, args.TrackingState);
        await OnGridItemChanged.InvokeAsync(itemChangedEventArgs);
        // Disposal is checked again because the component may be disposed while the consumer
        // callback runs.
        if (itemChangedEventArgs.CancelStateChangeInvoke || _isDisposed) return;

        await InvokeAsync(StateHasChanged);
    }

    private async Task OnDataSourceLoaded()
    {
        if (_isDisposed)
            return;

        Logger.Debug($"{_gridLogName} OnDataSourceLoaded; Count: {_dataSource?.Count}");

        // The grid's data is set through InvokeAsync, on the component's dispatcher.
        await InvokeAsync(() => SetGridData(_dataSource.GetReferenceInnerList()));

        if (_isDisposed) return;

        await OnDataSourceChanged.InvokeAsync(_dataSource);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// On first render, a collection passed as DataSource is loaded and awaited. Otherwise a server
    /// load starts and is not awaited, so rendering continues.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            if (_dataSource is null)
                return;

            if (_dataSourceParam != null)
                await _dataSource.LoadDataSource(_dataSourceParam, true);
            else
                TaskHelper.Forget(_dataSource.LoadDataSourceAsync(true));
        }

        await base.OnAfterRenderAsync(firstRender);
    }


    /// <summary>
    /// Guid ids get a new Guid. Int ids get the negated next unique number, so for example 5
    /// becomes -5. Any other TId type keeps its default value.
    /// </summary>
    private void SetNewId(TDataItem dataItem)
    {
        if (dataItem.Id is Guid)
        {
            dataItem.Id = (TId)_typeConverterId.ConvertTo(Guid.NewGuid(), typeof(TId));
        }
        else if (dataItem.Id is int)
        {
            var newIntId = AcDomain.NextUniqueInt32 * -1;
            dataItem.Id = (TId)_typeConverterId.ConvertTo(newIntId, typeof(TId));
        }
    }



    /// <summary>
    /// Passes true to the data source's Add; the Async variant below calls Add without it and then
    /// saves through SaveChangesToServerAsync.
    /// </summary>
    public Task AddDataItem(TDataItem dataItem)
    {
        if (!HasIdValue(dataItem)) SetNewId(dataItem);
        return _dataSource.Add(dataItem, true);
    }

    public Task AddDataItemAsync(TDataItem dataItem)
    {
        if (!HasIdValue(dataItem)) SetNewId(dataItem);
        // Add's task is not awaited; the save follows right after it.
        _dataSource.Add(dataItem);
        return SaveChangesToServerAsync();
    }

    public Task InsertDataItem(int index, TDataItem dataItem)
    {
        if (!HasIdValue(dataItem)) SetNewId(dataItem);
        return _dataSource.Insert(index, dataItem, true);
    }

    public Task InsertDataItemAsync(int index, TDataItem dataItem)
    {
        if (!HasIdValue(dataItem)) SetNewId(dataItem);
        _dataSource.Insert(index, dataItem);
        return SaveChangesToServerAsync();
    }

    protected PropertyInfo? GetDataItemPropertyInfo(string propertyName) => typeof(TDataItem).GetProperty(propertyName);

    protected virtual async Task OnCustomizeEditModel(GridCustomizeEditModelEventArgs e)
    {
        // For a new row, the id is assigned first. The parent key is then set through reflection:
        // if KeyFieldNameToParentId names no property, GetProperty returns null and SetValue
        // throws.
        var dataItem = e.EditModel as TDataItem;
        if (e.IsNew)
        {
            if (!HasIdValue(dataItem)) SetNewId(dataItem);

            if (ParentDataItem != null && !KeyFieldNameToParentId.IsNullOrWhiteSpace())
            {
                KeyFieldPropertyInfoToParent ??= GetDataItemPropertyInfo(KeyFieldNameToParentId);
                KeyFieldPropertyInfoToParent!.SetValue(dataItem, ParentDataItem.Id);
            }

            e.EditModel = dataItem;
        }

        // The state is set before the consumer callback runs, so the consumer already sees New or
        // Edit.
        GridEditState = e.IsNew ? MgGridEditState.New : MgGridEditState.Edit;

        await OnGridCustomizeEditModel.InvokeAsync(e);

        InfoPanelInstance?.SetEditMode(this, dataItem);
        await InvokeAsync(StateHasChanged);
    }

    private async Task OnEditStart(GridEditStartEventArgs e)
    {
        await OnGridEditStart.InvokeAsync(e);
    }

    /// <summary>
    /// Remembers the focused item and moves the info panel to it. A row change during an edit first
    /// clears the panel's edit mode. A null DataItem (no focused row) skips the panel but still
    /// raises the callback.
    /// </summary>
    protected virtual async Task OnFocusedRowChanged(GridFocusedRowChangedEventArgs e)
    {
        _focusedDataItem = e.DataItem;

        // A grid hierarchiában lefelé haladva mindegyik grid átszól az InfoPanel-nek,
        // így nem kell gridenként külön bejárni a WrapperInstance-ok listáját
        var infoPanel = InfoPanelInstance;
        if (infoPanel != null && e.DataItem != null)
        {
            if (GridEditState != MgGridEditState.None)
                infoPanel.ClearEditMode();

            infoPanel.RefreshData(this, e.DataItem, e.VisibleIndex);
        }

        await OnGridFocusedRowChanged.InvokeAsync(e);
    }

    private async Task OnItemSaving(GridEditModelSavingEventArgs e)
    {
        // Fills in a missing id, lets the consumer cancel, then writes the row and saves it. Edit
        // state and panel edit mode are reset only when the save was not canceled.
        var dataItem = e.EditModel as TDataItem;
        if (e.IsNew)
        {
            if (!HasIdValue(dataItem)) SetNewId(dataItem);
        }

        var actionType = e.IsNew ? "add" : "update";
        Logger.Debug($"{_gridLogName} OnItemSaving {actionType}; Id: {dataItem.Id}");

        await OnGridEditModelSaving.InvokeAsync(e);
        if (e.Cancel)
        {
            Logger.Debug($"{_gridLogName} OnItemSaving {actionType} canceled; Id: {dataItem.Id}");
            return;
        }

        if (e.IsNew)
        {
            // New rows edited at the top are inserted at index 0 so the list order matches where
            // the editor appeared; other positions append.
            if (EditNewRowPosition is GridEditNewRowPosition.Top or GridEditNewRowPosition.FixedOnTop)
                await InsertDataItemAsync(0, dataItem);
            else
                await AddDataItemAsync(dataItem);
        }
        else
        {
            await UpdateDataItemAsync(dataItem);
        }

        GridEditState = MgGridEditState.None;
        InfoPanelInstance?.ClearEditMode();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Resets the edit state and the panel so the row highlight disappears on the next render.
    /// </summary>
    private async Task OnEditCanceling(GridEditCancelingEventArgs e)
    {
        GridEditState = MgGridEditState.None;
        InfoPanelInstance?.ClearEditMode();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Returns the data source's save task directly. Only an exception thrown while calling
    /// SaveChangesAsync is caught; it is logged and a completed task is returned.
    /// </summary>
    private Task SaveChangesToServerAsync()
    {
        try
        {
            return _dataSource.SaveChangesAsync();
        }
        catch (Exception e)
        {
            Logger.Error($"{_gridLogName} SaveChangesToServerAsync->SaveChangesAsync error!", e);
        }

        return Task.CompletedTask;
    }


    /// <summary>
    /// Returns true only when the data source reports no unsaved items. Exceptions are logged and
    /// give false.
    /// </summary>
    private async Task<bool> SaveChangesToServer()
    {
        var result = false;

        try
        {
            var unsaved = await _dataSource.SaveChanges();
            result = unsaved.Count == 0;

            if (!result)
                Logger.Error($"{_gridLogName} SaveChangesToServer->SaveChanges error! unsavedCount: {unsaved.Count}");
        }
        catch (Exception ex)
        {
            Logger.Error($"{_gridLogName} OnItemSaving", ex);
        }

        return result;
    }


    /// <summary>
    /// The consumer can cancel. Otherwise the row is removed through the data source, with true
    /// passed to Remove.
    /// </summary>
    private async Task OnItemDeleting(GridDataItemDeletingEventArgs e)
    {
        Logger.Debug($"{_gridLogName} OnItemDeleting");
        await OnGridItemDeleting.InvokeAsync(e);

        if (e.Cancel)
        {
            Logger.Debug($"{_gridLogName} OnItemDeleting canceled");
            return;
        }

        var item = e.DataItem as TDataItem;
        await RemoveDataItem(item!);
    }

    /// <summary>
    /// Runs after the base grid has applied the parameters. On the first call it binds the key
    /// field to the IId Id, points the base callbacks at this class's handlers, replacing any
    /// values given to those base parameters at that time, and sets display defaults.
    /// </summary>
    protected override async Task SetParametersAsyncCore(ParameterView parameters)
    {
        await base.SetParametersAsyncCore(parameters);
        if (!IsFirstInitializeParameterCore)
        {
            KeyFieldName = "Id";

            // base class "core" events
            base.DataItemDeleting = EventCallback.Factory.Create<GridDataItemDeletingEventArgs>(this, OnItemDeleting);
            base.EditModelSaving = EventCallback.Factory.Create<GridEditModelSavingEventArgs>(this, OnItemSaving);
            base.CustomizeEditModel = EventCallback.Factory.Create<GridCustomizeEditModelEventArgs>(this, OnCustomizeEditModel);
            base.FocusedRowChanged = EventCallback.Factory.Create<GridFocusedRowChangedEventArgs>(this, OnFocusedRowChanged);
            base.EditStart = EventCallback.Factory.Create<GridEditStartEventArgs>(this, OnEditStart);
            EditCanceling = EventCallback.Factory.Create<GridEditCancelingEventArgs>(this, OnEditCanceling);
            // Subscribed once here; removed in DisposeAsync.
            CustomizeElement += OnCustomizeElement;

            TextWrapEnabled = false;
            AllowSelectRowByClick = true;
            HighlightRowOnHover = true;
            AutoCollapseDetailRow = true;
            AutoExpandAllGroupRows = false;

            IsFirstInitializeParameterCore = true;
        }
    }

    /// <summary>
    /// Filter cells get padding. While an edit is open, the focused data row or edit row gets an
    /// extra background style appended to any existing one.
    /// </summary>
    private void OnCustomizeElement(GridCustomizeElementEventArgs e)
    {
        if (e.ElementType == GridElementType.FilterCell)
            e.Style = "padding: 0.5rem; opacity: 0.75";

        if (e.ElementType == GridElementType.DataRow && GridEditState != MgGridEditState.None && e.VisibleIndex == GetFocusedRowIndex())
        {
            e.Style = string.IsNullOrEmpty(e.Style) ? "background-color: #fffbeb;" : e.Style + " background-color: #fffbeb;";
        }
        else if (e.ElementType == GridElementType.EditRow && GridEditState != MgGridEditState.None && e.VisibleIndex == GetFocusedRowIndex())
        {
            e.Style = string.IsNullOrEmpty(e.Style) ? "background-color: #fffbeb;" : e.Style + " background-color: #fffbeb;";
        }
    }

    /// <summary>
    /// One-time defaults derived from the row type. Example: TDataItem Order with no names given
    /// yields GridName "OrderGrid", log prefix "[OrderGrid]" and AutoSaveLayoutName "GridOrder".
    /// _gridLogName is empty until this runs.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (!IsFirstInitializeParameters)
        {
            if (GridName.IsNullOrWhiteSpace())
                GridName = typeof(TDataItem).Name + "Grid";

            _gridLogName = "[" + GridName + "]";

            if (AutoSaveLayoutName.IsNullOrWhiteSpace())
                AutoSaveLayoutName = "Grid" + typeof(TDataItem).Name;

            LayoutAutoLoading = Grid_LayoutAutoLoading;
            LayoutAutoSaving = Grid_LayoutAutoSaving;
            
            // Registers with the wrapper only once, thanks to the first-call guard.
            GridWrapper?.RegisterGrid(this);

            IsFirstInitializeParameters = true;
        }

        base.OnParametersSet();
    }

    /// <summary>
    /// Override perzisztens layout-nál: a konkrét felhasználó ID-ja adja a perzisztencia kulcsot.
    /// A base implementáció (auto-save pool) 0-t ad vissza.
    /// </summary>
    protected virtual int GetLayoutUserId() => 0;

    /// <summary>
    /// Override to read a value from browser storage (e.g. LocalStorage).
    /// Used by the standard and persistent layout overloads.
    /// </summary>
    protected virtual async Task<string?> GetStorageItem(string localStorageKey)
    {
        // Any interop failure yields null, which LoadLayoutFromLocalStorageAsync treats as no
        // stored layout.
        try
        {
            return await JSRuntime.InvokeAsync<string>("localStorage.getItem", localStorageKey);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// The first call captures the grid's starting layout as JSON before a stored layout replaces
    /// it; ResetLayoutAsync restores from it. A null result leaves the current layout in place.
    /// </summary>
    private async Task Grid_LayoutAutoLoading(GridPersistentLayoutEventArgs e)
    {
        BeginUpdate();

        _defaultLayoutJson ??= JsonSerializer.Serialize(SaveLayout());

        e.Layout = await LoadLayoutFromLocalStorageAsync(AutomaticLayoutStorageKey);

        EndUpdate();
    }

    /// <summary>
    /// Each automatic save goes to the AutoSave key only.
    /// </summary>
    private async Task Grid_LayoutAutoSaving(GridPersistentLayoutEventArgs e)
    {
        await SaveLayoutToLocalStorageAsync(e.Layout, AutomaticLayoutStorageKey);
    }

    /// <summary>
    /// An empty value, a missing key or invalid JSON all give null.
    /// </summary>
    protected virtual async Task<GridPersistentLayout?> LoadLayoutFromLocalStorageAsync(string localStorageKey)
    {
        try
        {
            var json = await GetStorageItem(localStorageKey);
            if (!string.IsNullOrWhiteSpace(json))
                return JsonSerializer.Deserialize<GridPersistentLayout>(json);
        }
        catch
        {
            // Silent fail
        }

        return null;
    }

    /// <summary>
    /// Serialization and storage errors are swallowed, so the caller cannot tell whether the layout
    /// was stored.
    /// </summary>
    protected virtual async Task SaveLayoutToLocalStorageAsync(GridPersistentLayout layout, string localStorageKey)
    {
        try
        {
            BeginUpdate();
            var json = JsonSerializer.Serialize(layout);
            EndUpdate();

            await JSRuntime.InvokeVoidAsync("localStorage.setItem", localStorageKey, json);
        }
        catch
        {
            // Silent fail
        }
    }

    protected virtual async Task RemoveLayoutFromLocalStorageAsync(string localStorageKey)
    {
        try
        {
            await JSRuntime.InvokeVoidAsync("localStorage.removeItem", localStorageKey);
        }
        catch
        {
            // Silent fail
        }
    }


    /// <summary>
    /// Writes the same layout under both keys, so the next automatic load restores what the user
    /// saved.
    /// </summary>
    public async Task SaveUserLayoutAsync()
    {
        var layout = SaveLayout();
        await SaveLayoutToLocalStorageAsync(layout, UserLayoutStorageKey);
        await SaveLayoutToLocalStorageAsync(layout, AutomaticLayoutStorageKey); // Also update auto-save so it doesn't reset
    }

    /// <summary>
    /// Without a stored user layout, the grid's layout stays unchanged.
    /// </summary>
    public async Task LoadUserLayoutAsync()
    {
        var layout = await LoadLayoutFromLocalStorageAsync(UserLayoutStorageKey);
        if (layout != null) LoadLayout(layout);
    }

    /// <summary>Visszaállítja az eredeti (legelső inicializáláskor mentett) layout-ot, és törli az auto-save cache-t.</summary>
    public async Task ResetLayoutAsync()
    {
        await RemoveLayoutFromLocalStorageAsync(AutomaticLayoutStorageKey);
        
        // If automatic loading never ran, no default was captured and only the stored auto-save
        // entry is removed.
        if (!string.IsNullOrWhiteSpace(_defaultLayoutJson))
        {
            var originalLayout = JsonSerializer.Deserialize<GridPersistentLayout>(_defaultLayoutJson);
            if (originalLayout != null) LoadLayout(originalLayout);
        }
    }

    /// <summary>
    /// True only when the user key holds a non-blank value.
    /// </summary>
    public async Task<bool> HasUserLayoutAsync()
    {
        var json = await GetStorageItem(UserLayoutStorageKey);
        return !json.IsNullOrWhiteSpace();
    }

    /// <summary>
    /// This resets the internal state of DevExpress Blazor Grid. Use with extreme caution only when absolutely necessary.
    /// </summary>
    public async Task ForceRenderAsync()
    {
        // The new key changes the SetKey value in BuildRenderTree, which makes Blazor tear down
        // and recreate the grid element tree.
        _gridRenderKey = System.Guid.NewGuid();
        await InvokeAsync(StateHasChanged);
    }


    /// <summary>
    /// Passes true to Update; the Async variant passes false and then saves through
    /// SaveChangesToServerAsync.
    /// </summary>
    public Task UpdateDataItem(TDataItem dataItem) => _dataSource.Update(dataItem, true);

    public Task UpdateDataItemAsync(TDataItem dataItem)
    {
        _dataSource.Update(dataItem, false);
        return SaveChangesToServerAsync();
    }

    public Task AddOrUpdateDataItem(TDataItem dataItem) => _dataSource.AddOrUpdate(dataItem, true);

    public Task RemoveDataItem(TDataItem dataItem) => _dataSource.Remove(dataItem, true);

    /// <summary>
    /// Forwards the grid's own RemoveMessageTag.
    /// </summary>
    public Task RemoveDataItem(TId id) => RemoveDataItem(id, RemoveMessageTag);

    public Task RemoveDataItem(TId id, int messageTag) => _dataSource.Remove(id, true);

    /// <summary>
    /// Passes false, unlike the true passed on the first-render load.
    /// </summary>
    public Task ReloadDataSourceAsync() => _dataSource.LoadDataSourceAsync(false);

    /// <summary>
    /// Does nothing at index 0 or when no row is focused (-1).
    /// </summary>
    public void StepPrevRow()
    {
        var rowIndex = GetFocusedRowIndex();
        if (rowIndex > 0) SetFocusedRowIndex(rowIndex - 1);
    }

    /// <summary>
    /// Example: with 5 visible rows, focus 3 moves to 4, while 4 or -1 stays put.
    /// </summary>
    public void StepNextRow()
    {
        var rowIndex = GetFocusedRowIndex();
        var rowCount = GetVisibleRowCount();
        if (rowIndex >= 0 && rowIndex < rowCount - 1)
            SetFocusedRowIndex(rowIndex + 1);
    }

    /// <summary>
    /// Set on every focus change in OnFocusedRowChanged.
    /// </summary>
    private object? _focusedDataItem;

    // Standalone (wrapper nélküli) grid esetén a saját state
    private bool _isStandaloneFullscreen;

    /// <summary>
    /// Wrapper nélküli grid esetén meghatározza a maximalizálás állapotát.
    /// </summary>
    public bool IsFullscreen => GridWrapper?.IsFullscreen ?? _isStandaloneFullscreen;

    /// <summary>
    /// Delegates to the wrapper when there is one; otherwise it flips the standalone flag that
    /// selects the overlay branch in BuildRenderTree.
    /// </summary>
    public void ToggleFullscreen()
    {
        if (GridWrapper != null)
        {
            GridWrapper.ToggleFullscreen();
            return;
        }

        _isStandaloneFullscreen = !_isStandaloneFullscreen;
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// The flag is set first, so data source handlers that are still running see it and stop.
    /// Repeated calls return at once.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_isDisposed) return;
        _isDisposed = true;

        if (_dataSource is not null)
        {
            _dataSource.OnDataSourceLoaded -= OnDataSourceLoaded;
            _dataSource.OnDataSourceItemChanged -= OnDataSourceItemChanged;
            _dataSource.OnSyncingStateChanged -= OnDataSourceSyncingStateChanged;
        }

        CustomizeElement -= OnCustomizeElement;

        GC.SuppressFinalize(this);
    }
    /// <summary>
    /// JSON of the layout captured on the first automatic load; null until then.
    /// </summary>
    private string? _defaultLayoutJson;
}
