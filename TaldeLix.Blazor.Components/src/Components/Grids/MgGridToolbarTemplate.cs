/*
 * Builds a DevExpress toolbar for a grid exposed through IMgGridBase, producing the render tree in
 * code instead of markup. BuildRenderTree opens an MgGridToolbarBase, hands it BuildToolbarItems
 * as child content and keeps the created instance in GridToolbar. The Layout and Export items get
 * their submenus from BuildLayoutItems and BuildExportItems. Each item's visibility and enabled
 * state come from grid state read at render time: whether it is editing, syncing or fullscreen,
 * and whether it has a focused row. Click handlers forward to Grid methods with the null-forgiving
 * operator, so Grid must be set before initialization and before any click.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TaldeLix.Blazor.Components.Components.Grids;

/// <summary>
/// Customizable MgGrid toolbar for DxGrid components.
/// </summary>
public class MgGridToolbarTemplate : ComponentBase
{
    /// <summary>
    /// Gets or sets whether to show only icons (no text).
    /// </summary>
    [Parameter]
    public bool ShowOnlyIcon { get; set; }

    /// <summary>
    /// Gets the associated grid.
    /// </summary>
    [Parameter]
    public IMgGridBase? Grid { get; set; }

    /// <summary>
    /// Extra items appended after the built-in ones; never rendered when OnlyGridEditTools is true,
    /// because BuildToolbarItems returns before reaching them.
    /// </summary>
    [Parameter]
    public RenderFragment? ToolbarItemsExtended { get; set; }

    /// <summary>
    /// Awaited by ReloadData_Click, which keeps the Reload item disabled while the callback is
    /// still running.
    /// </summary>
    [Parameter]
    public EventCallback<ToolbarItemClickEventArgs> OnReloadDataClick { get; set; }
    /// <summary>
    /// Defaults to false, unlike EnableNew and EnableEdit; even when true, Delete also needs a
    /// focused row and no sync in progress.
    /// </summary>
    [Parameter()] public bool EnableDelete { get; set; }

    /// <summary>
    /// When true, rendering stops after Next Row, dropping Column Chooser, Layout, Export, Reload,
    /// Fullscreen and ToolbarItemsExtended.
    /// </summary>
    [Parameter] public bool OnlyGridEditTools { get; set; }

    [Parameter] public bool EnableNew { get; set; } = true;
    [Parameter] public bool EnableEdit { get; set; } = true;

    /// <summary>
    /// Filled by the reference capture in BuildRenderTree, so it stays null until the first render
    /// has completed.
    /// </summary>
    public MgGridToolbarBase? GridToolbar { get; set; }

    /// <summary>
    /// A null Grid counts as editing, so without a grid New/Edit/Delete are hidden, Save/Cancel are
    /// shown and row navigation is disabled.
    /// </summary>
    private bool IsEditing => Grid is null || Grid.GridEditState != MgGridEditState.None;
    private bool IsSyncing => Grid?.IsSyncing ?? false;
    /// <summary>
    /// A null grid yields -1, so it reports no focused row; index 0 is a valid focused row because
    /// the test is &gt;= 0.
    /// </summary>
    private bool HasFocusedRow => (Grid?.GetFocusedRowIndex() ?? -1) >= 0;
    private bool IsFullscreenMode => Grid?.IsFullscreen ?? false;
    private string FullscreenButtonText => IsFullscreenMode ? "Exit Fullscreen" : "Fullscreen";
    private string FullscreenIconCssClass => IsFullscreenMode ? "grid-fullscreen-exit" : "grid-fullscreen";

    /// <summary>
    /// Enables Load Layout; set in OnInitializedAsync and again after a successful
    /// SaveLayout_Click, and not changed anywhere else.
    /// </summary>
    private bool _hasUserLayout;
    private bool _isReloadInProgress;
    /// <summary>
    /// Passed as the file name to all four export calls.
    /// </summary>
    private const string ExportFileName = "ExportResult";

    /// <summary>
    /// Sequence numbers are fixed literals so Blazor's diffing can match each frame to the same
    /// item across renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MgGridToolbarBase>(0);
        builder.AddComponentParameter(1, "Grid", Grid);
        builder.AddComponentParameter(2, "ItemRenderStyleMode", ToolbarRenderStyleMode.Plain);
        builder.AddComponentParameter(3, "ShowOnlyIcon", ShowOnlyIcon);
        // Casting the method group to RenderFragment lets MgGridToolbarBase call BuildToolbarItems
        // during its own render, so item states are recomputed each time the toolbar renders.
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)BuildToolbarItems);
        builder.AddComponentReferenceCapture(5, reference => GridToolbar = (MgGridToolbarBase)reference);
        builder.CloseComponent();
    }

    /// <summary>
    /// Returns an empty string when ShowOnlyIcon is set, leaving only the icon; the Layout submenu
    /// items bypass this and always show their text.
    /// </summary>
    private string ItemText(string text) => ShowOnlyIcon ? "" : text;

    /// <summary>
    /// New/Edit/Delete are visible only when not editing, and Save/Cancel only when editing, so
    /// just one of the two sets is shown at a time.
    /// </summary>
    private void BuildToolbarItems(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxToolbarItem>(0);
        builder.AddComponentParameter(1, "Text", ItemText("New"));
        builder.AddComponentParameter(2, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, NewItem_Click));
        builder.AddComponentParameter(3, "IconCssClass", "grid-new-row");
        builder.AddComponentParameter(4, "Visible", !IsEditing);
        builder.AddComponentParameter(5, "Enabled", EnableNew && !IsSyncing);
        builder.CloseComponent();

        builder.OpenComponent<DxToolbarItem>(6);
        builder.AddComponentParameter(7, "Text", ItemText("Edit"));
        builder.AddComponentParameter(8, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, EditItem_Click));
        builder.AddComponentParameter(9, "IconCssClass", "grid-edit-row");
        builder.AddComponentParameter(10, "Visible", !IsEditing);
        // Example: a focused index of -1 makes HasFocusedRow false, so Edit stays disabled even
        // when EnableEdit is true and no sync is running.
        builder.AddComponentParameter(11, "Enabled", EnableEdit && HasFocusedRow && !IsSyncing);
        builder.CloseComponent();

        builder.OpenComponent<DxToolbarItem>(12);
        builder.AddComponentParameter(13, "Text", ItemText("Delete"));
        builder.AddComponentParameter(14, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, DeleteItem_Click));
        builder.AddComponentParameter(15, "IconCssClass", "grid-delete-row");
        builder.AddComponentParameter(16, "Visible", !IsEditing);
        builder.AddComponentParameter(17, "Enabled", EnableDelete && HasFocusedRow && !IsSyncing);
        builder.CloseComponent();

        builder.OpenComponent<DxToolbarItem>(18);
        builder.AddComponentParameter(19, "Text", ItemText("Save"));
        builder.AddComponentParameter(20, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, SaveItem_Click));
        builder.AddComponentParameter(21, "IconCssClass", "grid-save");
        builder.AddComponentParameter(22, "Visible", IsEditing);
        builder.AddComponentParameter(23, "RenderStyle", ButtonRenderStyle.Primary);
        builder.CloseComponent();

        builder.OpenComponent<DxToolbarItem>(24);
        builder.AddComponentParameter(25, "Text", ItemText("Cancel"));
        builder.AddComponentParameter(26, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, CancelEdit_Click));
        builder.AddComponentParameter(27, "IconCssClass", "grid-cancel");
        builder.AddComponentParameter(28, "Visible", IsEditing);
        builder.AddComponentParameter(29, "RenderStyle", ButtonRenderStyle.Secondary);
        builder.CloseComponent();

        builder.OpenComponent<DxToolbarItem>(30);
        builder.AddComponentParameter(31, "Text", ItemText("Prev Row"));
        // BeginGroup starts a new visual group, separating row navigation from the edit actions.
        builder.AddComponentParameter(32, "BeginGroup", true);
        builder.AddComponentParameter(33, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, PrevRow_Click));
        builder.AddComponentParameter(34, "IconCssClass", "grid-chevron-up");
        builder.AddComponentParameter(35, "Enabled", HasFocusedRow && !IsSyncing && !IsEditing);
        builder.CloseComponent();

        builder.OpenComponent<DxToolbarItem>(36);
        builder.AddComponentParameter(37, "Text", ItemText("Next Row"));
        builder.AddComponentParameter(38, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, NextRow_Click));
        builder.AddComponentParameter(39, "IconCssClass", "grid-chevron-down");
        builder.AddComponentParameter(40, "Enabled", HasFocusedRow && !IsSyncing && !IsEditing);
        builder.CloseComponent();

        // Everything after this point is left out when OnlyGridEditTools is set.
        if (OnlyGridEditTools) return;

        builder.OpenComponent<DxToolbarItem>(41);
        builder.AddComponentParameter(42, "Text", ItemText("Column Chooser"));
        builder.AddComponentParameter(43, "BeginGroup", true);
        builder.AddComponentParameter(44, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, ColumnChooserItem_Click));
        builder.AddComponentParameter(45, "IconCssClass", "grid-column-chooser");
        builder.CloseComponent();

        builder.OpenComponent<DxToolbarItem>(46);
        builder.AddComponentParameter(47, "Text", ItemText("Layout"));
        builder.AddComponentParameter(48, "IconCssClass", "grid-layout");
        // Layout has no Click handler; it only opens the submenu built by BuildLayoutItems.
        builder.AddComponentParameter(49, "Items", (RenderFragment)BuildLayoutItems);
        builder.CloseComponent();

        builder.OpenComponent<DxToolbarItem>(50);
        builder.AddComponentParameter(51, "Text", ItemText("Export"));
        builder.AddComponentParameter(52, "IconCssClass", "grid-export");
        // Passed Visible false, so the Export submenu and its four export actions do not appear,
        // whatever Enabled evaluates to.
        builder.AddComponentParameter(53, "Visible", false);
        builder.AddComponentParameter(54, "Enabled", HasFocusedRow && !IsEditing);
        builder.AddComponentParameter(55, "Items", (RenderFragment)BuildExportItems);
        builder.CloseComponent();

        builder.OpenComponent<DxToolbarItem>(56);
        builder.AddComponentParameter(57, "Text", ItemText("Reload data"));
        builder.AddComponentParameter(58, "BeginGroup", true);
        builder.AddComponentParameter(59, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, ReloadData_Click));
        builder.AddComponentParameter(60, "IconCssClass", "grid-refresh");
        // Disabled while the grid syncs, while editing, or while this toolbar's own reload
        // callback is still being awaited.
        builder.AddComponentParameter(61, "Enabled", !IsSyncing && !_isReloadInProgress && !IsEditing);
        builder.CloseComponent();

        builder.OpenComponent<DxToolbarItem>(62);
        builder.AddComponentParameter(63, "Text", ItemText(FullscreenButtonText));
        builder.AddComponentParameter(64, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, Fullscreen_Click));
        builder.AddComponentParameter(65, "IconCssClass", FullscreenIconCssClass);
        builder.AddComponentParameter(66, "Enabled", !IsEditing);
        builder.CloseComponent();

        builder.AddContent(67, ToolbarItemsExtended);
    }

    /// <summary>
    /// Sequence numbers restart at 0 because this is a separate fragment with its own frame
    /// sequence; Load Layout is enabled only once a saved layout is known to exist.
    /// </summary>
    private void BuildLayoutItems(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxToolbarItem>(0);
        builder.AddComponentParameter(1, "Text", "Load Layout");
        builder.AddComponentParameter(2, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, LoadLayout_Click));
        builder.AddComponentParameter(3, "IconCssClass", "grid-layout-load");
        builder.AddComponentParameter(4, "Enabled", _hasUserLayout);
        builder.CloseComponent();

        builder.OpenComponent<DxToolbarItem>(5);
        builder.AddComponentParameter(6, "Text", "Save Layout");
        builder.AddComponentParameter(7, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, SaveLayout_Click));
        builder.AddComponentParameter(8, "IconCssClass", "grid-layout-save");
        builder.CloseComponent();

        builder.OpenComponent<DxToolbarItem>(9);
        builder.AddComponentParameter(10, "BeginGroup", true);
        builder.AddComponentParameter(11, "Text", "Reset Layout");
        builder.AddComponentParameter(12, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, ResetLayout_Click));
        builder.AddComponentParameter(13, "IconCssClass", "grid-layout-reset");
        builder.CloseComponent();
    }

    /// <summary>
    /// Unlike the Layout items, these labels go through ItemText, so in icon-only mode they render
    /// without text.
    /// </summary>
    private void BuildExportItems(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxToolbarItem>(0);
        builder.AddComponentParameter(1, "Text", ItemText("To CSV"));
        builder.AddComponentParameter(2, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, ExportCsvItem_Click));
        builder.AddComponentParameter(3, "IconCssClass", "grid-export-xlsx");
        builder.CloseComponent();

        builder.OpenComponent<DxToolbarItem>(4);
        builder.AddComponentParameter(5, "Text", ItemText("To XLSX"));
        builder.AddComponentParameter(6, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, ExportXlsxItem_Click));
        builder.AddComponentParameter(7, "IconCssClass", "grid-export-xlsx");
        builder.CloseComponent();

        builder.OpenComponent<DxToolbarItem>(8);
        builder.AddComponentParameter(9, "Text", ItemText("To XLS"));
        builder.AddComponentParameter(10, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, ExportXlsItem_Click));
        builder.AddComponentParameter(11, "IconCssClass", "grid-export-xlsx");
        builder.CloseComponent();

        builder.OpenComponent<DxToolbarItem>(12);
        builder.AddComponentParameter(13, "Text", ItemText("To PDF"));
        builder.AddComponentParameter(14, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, ExportPdfItem_Click));
        builder.AddComponentParameter(15, "IconCssClass", "grid-export-pdf");
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs once per component instance; Grid must already be assigned here or the null-forgiving
    /// dereference throws.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Check if user has saved layout
        _hasUserLayout = await Grid!.HasUserLayoutAsync();
    }

    /// <summary>
    /// The finally block clears the flag even if the callback throws, so the Reload item cannot
    /// stay disabled after a failed reload.
    /// </summary>
    private async Task ReloadData_Click(ToolbarItemClickEventArgs e)
    {
        _isReloadInProgress = true;
        try
        {
            await OnReloadDataClick.InvokeAsync(e);
        }
        finally
        {
            _isReloadInProgress = false;
        }
    }

    private async Task NewItem_Click()
        => await Grid!.StartEditNewRowAsync();

    /// <summary>
    /// The focused index is read at click time and passed straight to the grid.
    /// </summary>
    private async Task EditItem_Click()
        => await Grid!.StartEditRowAsync(Grid.GetFocusedRowIndex());

    /// <summary>
    /// Passes the current focused index to the grid's delete confirmation; this handler removes
    /// nothing itself.
    /// </summary>
    private void DeleteItem_Click()
        => Grid!.ShowRowDeleteConfirmation(Grid.GetFocusedRowIndex());

    private async Task SaveItem_Click()
        => await Grid!.SaveChangesAsync();

    private async Task CancelEdit_Click()
        => await Grid!.CancelEditAsync();

    private void PrevRow_Click()
        => Grid!.StepPrevRow();

    private void NextRow_Click()
        => Grid!.StepNextRow();

    /// <summary>
    /// Takes the event args, unlike most handlers; EventCallback.Factory.Create accepts both
    /// parameterless and argument-taking delegates.
    /// </summary>
    private void ColumnChooserItem_Click(ToolbarItemClickEventArgs e)
        => Grid!.ShowColumnChooser();

    private void Fullscreen_Click()
        => Grid!.ToggleFullscreen();

    private async Task ExportXlsxItem_Click()
        => await Grid!.ExportToXlsxAsync(ExportFileName);

    private async Task ExportXlsItem_Click()
        => await Grid!.ExportToXlsAsync(ExportFileName);

    private async Task ExportCsvItem_Click()
        => await Grid!.ExportToCsvAsync(ExportFileName);

    private async Task ExportPdfItem_Click()
        => await Grid!.ExportToPdfAsync(ExportFileName);

    private async Task LoadLayout_Click()
        => await Grid!.LoadUserLayoutAsync();

    /// <summary>
    /// The flag is set only after the save completes, which enables Load Layout on the next render;
    /// if the save throws, the flag stays unchanged.
    /// </summary>
    private async Task SaveLayout_Click()
    {
        await Grid!.SaveUserLayoutAsync();
        _hasUserLayout = true;
    }

    /// <summary>
    /// Leaves _hasUserLayout unchanged, so Load Layout stays enabled after a reset if it was
    /// enabled before.
    /// </summary>
    private async Task ResetLayout_Click()
        => await Grid!.ResetLayoutAsync();
}
