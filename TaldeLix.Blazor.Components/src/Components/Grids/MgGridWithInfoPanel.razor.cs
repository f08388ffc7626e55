/*
 * Renders grid content beside an optional info pane inside a horizontal DxSplitter, and cascades
 * itself to descendants. The public RegisterGrid and RegisterInfoPanel methods store the current
 * grid and info panel. The fullscreen methods flip a flag that wraps the same main content in an
 * overlay, whose header shows the registered grid's caption and a close button. The first
 * RegisterGrid call starts reading the info pane size from browser localStorage, using a key built
 * from the grid's AutomaticLayoutStorageKey. Each size reported by the splitter is written back
 * under that key; until loading finishes, the InfoPanelSize parameter is shown.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace TaldeLix.Blazor.Components.Components.Grids;

public partial class MgGridWithInfoPanel : ComponentBase
{
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;

    [Parameter]
    public RenderFragment? GridContent { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public string InfoPanelSize { get; set; } = "400px";

    [Parameter]
    public bool ShowInfoPanel { get; set; } = true;

    /// <summary>
    /// Size actually passed to the info pane: InfoPanelSize until loading finishes, then the stored
    /// value, then whatever the splitter reports.
    /// </summary>
    private string _currentInfoPanelSize = "400px";

    private IInfoPanelBase? _infoPanelInstance;
    private IMgGridBase? _currentGrid;

    private bool _isFullscreen;
    public bool IsFullscreen => _isFullscreen;

    public IInfoPanelBase? InfoPanelInstance
    {
        get => _infoPanelInstance;
        set => _infoPanelInstance = value;
    }

    /// <summary>
    /// Set once a load attempt ends, whether a value was found, none was stored, or the call
    /// failed. After that, OnParametersSet no longer overwrites the size and RegisterGrid starts no
    /// new load.
    /// </summary>
    private bool _sizeLoaded;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // CascadingValue for this component
        __builder.OpenComponent<CascadingValue<MgGridWithInfoPanel>>(0);
        // Passes this instance itself as the cascaded value, so descendants can reach its public
        // methods.
        __builder.AddComponentParameter(1, "Value", this);
        __builder.AddComponentParameter(2, "ChildContent", (RenderFragment)((__builder2) =>
        {
            // Both branches render RenderMainContent, so fullscreen only adds the overlay, header
            // and body wrapper around the same splitter.
            if (_isFullscreen)
            {
                // Fullscreen overlay
                __builder2.OpenElement(3, "div");
                __builder2.AddAttribute(4, "class", "mg-fullscreen-overlay");
                
                // Header
                __builder2.OpenElement(5, "div");
                __builder2.AddAttribute(6, "class", "mg-fullscreen-header");
                __builder2.OpenElement(7, "span");
                __builder2.AddAttribute(8, "class", "mg-fullscreen-title");
                // Falls back to the text "Grid" while no grid has registered.
                __builder2.AddContent(9, _currentGrid?.Caption ?? "Grid");
                __builder2.CloseElement();
                
                __builder2.AddMarkupContent(10, @"
                ");
                __builder2.OpenElement(11, "button");
                __builder2.AddAttribute(12, "type", "button");
                __builder2.AddAttribute(13, "class", "btn-close btn-close-white");
                __builder2.AddAttribute(14, "aria-label", "Close");
                // The close button leaves fullscreen through ExitFullscreen, which re-renders
                // without the overlay.
                __builder2.AddAttribute<MouseEventArgs>(15, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, (MouseEventArgs __e) => ExitFullscreen()));
                __builder2.CloseElement();
                __builder2.CloseElement(); // End header
                
                __builder2.AddMarkupContent(16, @"
            ");
                __builder2.OpenElement(17, "div");
                __builder2.AddAttribute(18, "class", "mg-fullscreen-body");
                __builder2.AddContent(19, RenderMainContent());
                __builder2.CloseElement(); // End body
                
                __builder2.CloseElement(); // End overlay
            }
            else
            {
                __builder2.AddContent(20, RenderMainContent());
            }
        }));
        __builder.CloseComponent();
    }

    /// <summary>
    /// Holds a single panel, so a later registration replaces the earlier one, as the
    /// InfoPanelInstance setter also does.
    /// </summary>
    public void RegisterInfoPanel(IInfoPanelBase infoPanel)
    {
        _infoPanelInstance = infoPanel;
    }

    /// <summary>
    /// Keeps only the latest grid, which supplies both the fullscreen caption and the storage key
    /// for the pane size.
    /// </summary>
    public void RegisterGrid(IMgGridBase grid)
    {
        _currentGrid = grid;
        
        // Load saved size on first grid registration
        if (!_sizeLoaded)
        {
            // Not awaited, so RegisterGrid returns at once. LoadSavedSizeAsync catches its own
            // exceptions, so none are lost here.
            _ = LoadSavedSizeAsync();
        }
    }

    /// <summary>
    /// Each fullscreen method calls StateHasChanged itself, so the change shows even when the
    /// method is called by another component.
    /// </summary>
    public void ToggleFullscreen()
    {
        _isFullscreen = !_isFullscreen;
        StateHasChanged();
    }

    public void EnterFullscreen()
    {
        _isFullscreen = true;
        StateHasChanged();
    }

    public void ExitFullscreen()
    {
        _isFullscreen = false;
        StateHasChanged();
    }

    private string? GetStorageKey()
    {
        if (_currentGrid == null) return null;
        
        // Example: a grid whose AutomaticLayoutStorageKey is "Orders" gives the key
        // "Splitter_Orders".
        return "Splitter_" + _currentGrid.AutomaticLayoutStorageKey;
    }

    private async Task LoadSavedSizeAsync()
    {
        if (_currentGrid == null) return;

        try
        {
            var storageKey = GetStorageKey();

            // localStorage.getItem yields null for a missing key, which the whitespace check below
            // routes to the default branch.
            var savedSize = await JSRuntime.InvokeAsync<string?>("localStorage.getItem", storageKey);

            if (!string.IsNullOrWhiteSpace(savedSize))
            {
                _currentInfoPanelSize = savedSize;
                _sizeLoaded = true;
                // Re-render goes through InvokeAsync because this code resumes after an await, in
                // a task that RegisterGrid started without awaiting.
                await InvokeAsync(StateHasChanged);
            }
            else
            {
                // No stored size: OnParametersSet has already shown InfoPanelSize, so no re-render
                // is requested here.
                _currentInfoPanelSize = InfoPanelSize;
                _sizeLoaded = true;
            }
        }
        catch
        {
            // Fallback to default size on error
            _currentInfoPanelSize = InfoPanelSize;
            // Failures, such as JS interop being unavailable during prerendering, still end
            // loading, so later parameter sets stop resetting the size.
            _sizeLoaded = true;
        }
    }

    private async Task SaveSizeAsync(string size)
    {
        if (_currentGrid == null) return;

        try
        {
            var storageKey = GetStorageKey();
            
            // Errors are swallowed; the in-memory size is already updated by the caller, so
            // resizing keeps working without storage.
            await JSRuntime.InvokeVoidAsync("localStorage.setItem", storageKey, size);
        }
        catch
        {
            // Silently ignore save errors
        }
    }

    /// <summary>
    /// Wired to the info pane's SizeChanged. The field is updated before saving, so the next render
    /// keeps the dragged size even if saving fails.
    /// </summary>
    private async Task OnInfoPanelSizeChanged(string newSize)
    {
        _currentInfoPanelSize = newSize;
        await SaveSizeAsync(newSize);
    }

    /// <summary>
    /// Once loading has finished, a changed InfoPanelSize parameter no longer affects the pane.
    /// </summary>
    protected override void OnParametersSet()
    {
        // If size hasn't been loaded yet, show InfoPanelSize immediately
        // This prevents flickering on first render
        if (!_sizeLoaded)
        {
            _currentInfoPanelSize = InfoPanelSize;
        }
        
        base.OnParametersSet();
    }

    private RenderFragment RenderMainContent()
    {
        return (__builder) =>
        {
            // Without the info panel, grid content renders directly with no splitter, and the
            // stored size is not used.
            if (ShowInfoPanel)
            {
                __builder.OpenComponent<DxSplitter>(21);
                __builder.AddComponentParameter(22, "Width", (object)"100%");
                // Fills the overlay in fullscreen; otherwise no height is set.
                __builder.AddComponentParameter(23, "Height", (object?)(_isFullscreen ? "100%" : (string?)null));
                __builder.AddComponentParameter(24, "CssClass", (object)"mg-grid-with-info-panel");
                __builder.AddComponentParameter(25, "Orientation", (object)Orientation.Horizontal);
                __builder.AddAttribute(26, "Panes", (RenderFragment)((__builder2) =>
                {
                    __builder2.OpenComponent<DxSplitterPane>(27);
                    __builder2.AddAttribute(28, "ChildContent", (RenderFragment)((__builder3) =>
                    {
                        __builder3.AddContent(29, GridContent);
                    }));
                    __builder2.CloseComponent();
                    
                    __builder2.AddMarkupContent(30, @"
                    ");
                    __builder2.OpenComponent<DxSplitterPane>(31);

                    __builder2.AddComponentParameter(32, "Size", (object)_currentInfoPanelSize);
                    __builder2.AddComponentParameter(33, "MinSize", (object)"0px");
                    __builder2.AddComponentParameter(34, "MaxSize", (object)"100%");
                    // With MinSize "0px" and collapsing allowed, the info pane can shrink to
                    // nothing; MaxSize "100%" lets it cover the grid.
                    __builder2.AddComponentParameter(35, "AllowCollapse", (object)true);
                    __builder2.AddComponentParameter(36, "CssClass", (object)"mg-info-panel-pane");
                    __builder2.AddComponentParameter(37, "SizeChanged", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>((object)this, OnInfoPanelSizeChanged));
                    __builder2.AddAttribute(38, "ChildContent", (RenderFragment)((__builder3) =>
                    {
                        // Supplied ChildContent replaces the default MgGridInfoPanel inside the
                        // pane.
                        if (ChildContent != null)
                        {
                            __builder3.AddContent(39, ChildContent);
                        }
                        else
                        {
                            __builder3.OpenComponent<MgGridInfoPanel>(40);
                            __builder3.CloseComponent();
                        }
                    }));
                    __builder2.CloseComponent();
                }));
                __builder.CloseComponent();
            }
            else
            {
                __builder.AddContent(41, GridContent);
            }
        };
    }
}
