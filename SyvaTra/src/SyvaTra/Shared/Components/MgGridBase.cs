/*
 * A DevExpress grid that sets itself up on its first parameter pass, styles rows, moves row focus
 * one step at a time and keeps layouts in the browser's localStorage through JS interop. On the
 * first SetParametersAsyncCore it sets the key field and subscribes the row-styling handler. On
 * the first OnParametersSet it applies defaults, many of which depend on IsMasterGrid, and wires
 * layout auto-loading and auto-saving when a layout name is given. Auto-saved and user-saved
 * layouts go under separate keys that both carry the customer id, so auto-saving never overwrites
 * a user's saved layout.
 */
using DevExpress.Blazor;
using SyvaTra.Shared.Services.SignalRs;
using TaldeLix.Blazor.Components;
using TaldeLix.Blazor.Components.Components.Grids;
using TaldeLix.Core.Interfaces;
using TaldeLix.Core.Loggers;
using DraleLix.Common;
using DraleLix.Common.Dtos;
using DraleLix.Common.Models;
using Microsoft.AspNetCore.Components;
using System.Collections;
using System.Linq.Expressions;
using Microsoft.JSInterop;
using System.Text.Json;
using TaldeLix.Core.Extensions;
using TaldeLix.Utils.Extensions;

#nullable enable
namespace SyvaTra.Shared.Components;

public class MgGridBase : DxGrid, IMgGridBase
{
    /// <summary>
    /// Set after the first SetParametersAsyncCore so the key field and the CustomizeElement
    /// subscription happen once; without it the handler would be added again on every parameter
    /// update and run several times per element.
    /// </summary>
    private bool _isFirstInitializeParameterCore;
    /// <summary>
    /// Guards the one-time defaults in OnParametersSet, so later parameter passes don't reassign
    /// page size, modes and layout handlers.
    /// </summary>
    private bool _isFirstInitializeParameters;

    /// <summary>
    /// Becomes true only after the first render.
    /// </summary>
    public bool PreRendered { get; set; }
    
    /// <summary>
    /// No Syncing: Always false
    /// </summary>
    public bool IsSyncing => false;

    public MgGridEditState GridEditState { get; private set; }

    [CascadingParameter] public IMgGridBase? ParentGrid { get; set; }

    /// <summary>
    /// Walks ParentGrid links upward until one has no parent; a grid with no parent returns itself,
    /// and a detail grid nested in a master returns the master.
    /// </summary>
    public IMgGridBase GetRootGrid()
    {
        IMgGridBase result = this;
        while (result.ParentGrid != null)
            result = result.ParentGrid;

        return result;
    }

    public IInfoPanelBase? InfoPanelInstance { get; set; }

    public bool IsFullscreen => false;

    /// <summary>
    /// For AutoSaveLayoutName "Orders" and customer id 7 this is "Orders_Master_AutoSave_7"; with
    /// no customer it ends in "_0", so all such sessions share one key.
    /// </summary>
    public string AutomaticLayoutStorageKey => $"{AutoSaveLayoutName}_Master_AutoSave_{LoggedInModel.CustomerDto?.Id ?? 0}";
    /// <summary>
    /// "Orders_Master_AutoSave_7" becomes "Orders_Master_UserSave_7"; Replace changes every
    /// occurrence, including one inside AutoSaveLayoutName itself.
    /// </summary>
    private string UserLayoutStorageKey => AutomaticLayoutStorageKey.Replace("_AutoSave_", "_UserSave_");


    public void ToggleFullscreen()
    {
    }

    #region Services

    [Inject] public required IEnumerable<IAcLogWriterClientBase> LogWriters { get; set; }
    [Inject] public required DraleLixSignalRClient DraleLixSignalRClient { get; set; }
    [Inject] public required LoggedInModel LoggedInModel { get; set; }
    [Inject] public required IJSRuntime JSRuntime { get; set; }

    #endregion Services

    #region Parameters

    [Parameter] public bool IsMasterGrid { get; set; } 
    [Parameter] public string AutoSaveLayoutName { get; set; }

    /// <summary>
    /// Reads and writes the grid's own Data, so binding DataSource feeds the DevExpress grid
    /// directly.
    /// </summary>
    [Parameter]
    public required object? DataSource
    {
        get => Data;
        set => Data = value;
    }

    #endregion Parameters

    protected override async Task OnInitializedAsync()
    {
    }

    /// <summary>
    /// Virtual so derived grids can change who sees the detail button; for non-administrators every
    /// data row gets the hiding class.
    /// </summary>
    protected virtual void CustomizeElementHideDetailButton(GridCustomizeElementEventArgs e)
    {
        if (e.ElementType == GridElementType.DataRow && !LoggedInModel.IsAdministrator)
        {
            e.CssClass = "hideDetailButton";
        }
    }

    protected void OnCustomizeElement(GridCustomizeElementEventArgs e)
    {
        // Stripes odd visible rows (1, 3, 5…) of master grids only, and skips selected or focused
        // rows so their highlight is not overridden.
        if (IsMasterGrid && e.ElementType == GridElementType.DataRow && e.VisibleIndex % 2 == 1 &&
            !e.Grid.IsRowSelected(e.VisibleIndex) && !e.Grid.IsRowFocused(e.VisibleIndex))
        {
            e.CssClass = " alt-item";
        }
        // This assigns CssClass, so for non-administrators it replaces the " alt-item" class set
        // just above.
        CustomizeElementHideDetailButton(e);

        if (e.ElementType == GridElementType.GroupRow)
        {
            e.Style = "background-color: #E6E6E6;";
        }
    }

    protected override Task SetParametersAsyncCore(ParameterView parameters)
    {
        // Runs before the base applies the incoming parameters, and only on the first call.
        if (!_isFirstInitializeParameterCore)
        {
            // nameof gives "Id", the int key every IId<int> row exposes.
            KeyFieldName = nameof(IId<int>.Id);
            CustomizeElement += OnCustomizeElement;

            _isFirstInitializeParameterCore = true;
        }
        return base.SetParametersAsyncCore(parameters);
    }

    protected override void OnParametersSet()
    {
        if (!_isFirstInitializeParameters)
        {
            #region Parameters
            SizeMode = SizeMode.Small;
            ShowGroupPanel = IsMasterGrid;
            ShowSearchBox = IsMasterGrid;
            ShowFilterRow = IsMasterGrid;
            FilterMenuButtonDisplayMode = IsMasterGrid ? GridFilterMenuButtonDisplayMode.Always : GridFilterMenuButtonDisplayMode.Never;

            // Detail templates render only for master grids: those open their rows by the button.
            DetailRowDisplayMode = IsMasterGrid ? GridDetailRowDisplayMode.Auto : GridDetailRowDisplayMode.Never;
            DetailExpandButtonDisplayMode = IsMasterGrid ? GridDetailExpandButtonDisplayMode.Auto : GridDetailExpandButtonDisplayMode.Never;

            TextWrapEnabled = false;
            AllowSelectRowByClick = true;
            HighlightRowOnHover = true;
            AutoCollapseDetailRow = true;
            AutoExpandAllGroupRows = false;

            PagerVisible = true;
            // SizeMode was set to Small a few lines up, so master grids get 20 rows per page here
            // and other grids get 10.
            PageSize = IsMasterGrid ? (SizeMode == SizeMode.Small ? 20 : 15) : 10;

            AllowColumnReorder = true;
            AllowGroup = IsMasterGrid;
            AllowSort = true;

            EditMode = GridEditMode.EditRow;
            FocusedRowEnabled = true;

            ColumnResizeMode = GridColumnResizeMode.NextColumn;
            PageSizeSelectorVisible = true;
            #endregion

            // Auto layout persistence needs both a master grid and a non-blank name; without them
            // no localStorage handlers are attached.
            if (IsMasterGrid && !AutoSaveLayoutName.IsNullOrWhiteSpace())
            {
                LayoutAutoLoading = Grid_LayoutAutoLoading;
                LayoutAutoSaving = Grid_LayoutAutoSaving;
            }

            _isFirstInitializeParameters = true;
        }

        base.OnParametersSet();
    }

    protected override void OnAfterRender(bool firstRender)
    {
        if (firstRender)
        {
            PreRendered = true;
        }
    }

    public void StepPrevRow()
    {
        // A focused index of -1 (no focus) or 0 (first row) leaves focus where it is.
        var actIdx = GetFocusedRowIndex();
        if (actIdx <= 0) return;
        SetFocusedRowIndex(actIdx - 1);
    }

    public void StepNextRow()
    {
        var actIdx = GetFocusedRowIndex();
        var visibleRows = GetVisibleRowCount();

        // With 10 visible rows, focus on index 9 stays put, as does no focus (-1); otherwise focus
        // moves down one row.
        if (actIdx < 0 || actIdx >= (visibleRows - 1)) return;

        SetFocusedRowIndex(actIdx + 1);
    }

    #region Props

    public bool ShowInfoPanel { get; set; }
    public string Caption { get; set; }

    #endregion Props

    #region LayoutSave

    private async Task Grid_LayoutAutoLoading(GridPersistentLayoutEventArgs e)
    {
        e.Layout = await LoadLayoutFromLocalStorageAsync(AutomaticLayoutStorageKey);
    }

    private async Task Grid_LayoutAutoSaving(GridPersistentLayoutEventArgs e)
    {
        await SaveLayoutToLocalStorageAsync(e.Layout, AutomaticLayoutStorageKey);
    }

    /// <summary>
    /// Returns null when the key is missing or blank, or when the JS call or JSON parsing throws,
    /// so the caller gets no layout instead of an exception.
    /// </summary>
    private async Task<GridPersistentLayout?> LoadLayoutFromLocalStorageAsync(string localStorageKey)
    {
        try
        {
            var savedLayout = await JSRuntime.InvokeAsync<string>("localStorage.getItem", localStorageKey);
            if (!savedLayout.IsNullOrWhiteSpace())
            {
                return savedLayout.JsonTo<GridPersistentLayout>();
            }
        }
        catch
        {
            // Hiba esetén nem töltünk be mentett elrendezést
        }

        return null;
    }

    /// <summary>
    /// Serializes the layout to JSON and stores it; any failure is swallowed and nothing is saved.
    /// </summary>
    private async Task SaveLayoutToLocalStorageAsync(GridPersistentLayout layout, string localStorageKey)
    {
        try
        {
            var layoutString = layout.ToJson();
            await JSRuntime.InvokeVoidAsync("localStorage.setItem", localStorageKey, layoutString);
        }
        catch
        {
            // Hiba esetén nem sikerült elmenteni az elrendezést
        }
    }

    /// <summary>
    /// Clears only the automatic key; the user-saved layout stays.
    /// </summary>
    private async Task RemoveLayoutFromLocalStorageAsync()
    {
        try
        {
            await JSRuntime.InvokeVoidAsync("localStorage.removeItem", AutomaticLayoutStorageKey);
        }
        catch
        {
            // Hiba esetén nem sikerült törölni
        }
    }

    /// <summary>
    /// Mentés: Aktuális Grid layout mentése felhasználói preferenciaként
    /// </summary>
    public async Task SaveUserLayoutAsync()
    {
        // Captures the grid's current layout and stores it under the user key, which auto-saving
        // never writes to.
        var layout = SaveLayout();
        await SaveLayoutToLocalStorageAsync(layout, UserLayoutStorageKey);
    }

    /// <summary>
    /// Betöltés: Mentett felhasználói layout betöltése
    /// </summary>
    public async Task LoadUserLayoutAsync()
    {
        var layout = await LoadLayoutFromLocalStorageAsync(UserLayoutStorageKey);
        // When nothing is stored or the value can't be read, the current layout is kept unchanged.
        if (layout != null)
        {
            LoadLayout(layout);
        }
    }

    /// <summary>
    /// Visszaállítás: Alapértelmezett layout betöltése
    /// </summary>
    public async Task ResetLayoutAsync()
    {
        // Deletes the auto-saved layout, then reloads the page so the grid starts from its
        // defaults; a user-saved layout stays available to LoadUserLayoutAsync.
        await RemoveLayoutFromLocalStorageAsync();
        // Not inside a try, so a failing reload call surfaces to the caller.
        await JSRuntime.InvokeVoidAsync("location.reload");
    }

    /// <summary>
    /// Megnézi hogy van-e mentett felhasználói layout
    /// </summary>
    public async Task<bool> HasUserLayoutAsync()
    {
        try
        {
            // Only checks for a non-blank stored string without parsing it, so an unreadable value
            // still yields true while LoadUserLayoutAsync would apply nothing.
            var layout = await JSRuntime.InvokeAsync<string?>("localStorage.getItem", UserLayoutStorageKey);
            return !string.IsNullOrWhiteSpace(layout);
        }
        catch
        {
            return false;
        }
    }
    #endregion
}
