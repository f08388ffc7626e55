using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;

namespace TaldeLix.Blazor.Components.Components.Grids;

/// <summary>
/// Customizable MgGrid toolbar for DxGrid components.
/// </summary>
public class MgGridToolbarBase : DxToolbar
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
    /// Callback invoked when refresh button is clicked.
    /// </summary>
    [Parameter]
    public Func<ToolbarItemClickEventArgs, Task>? RefreshClick { get; set; }
}
