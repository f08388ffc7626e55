using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace TaldeLix.Blazor.Components.Components;

/// <summary>
/// Lazy loading wrapper komponens IntersectionObserver-rel.
/// A tartalom csak akkor renderelődik, amikor láthatóvá válik a viewport-ban.
/// </summary>
public class MgLazyLoadContent : ComponentBase, IAsyncDisposable
{
    private ElementReference _containerRef;
    private DotNetObjectReference<MgLazyLoadContent>? _dotNetRef;
    private bool _isObserverInitialized;

    [Inject]
    private IJSRuntime JS { get; set; } = default!;
    
    /// <summary>
    /// A tartalom, amit lazy loading-gal jelenjen meg.
    /// </summary>
    [Parameter, EditorRequired]
    public RenderFragment ChildContent { get; set; } = default!;
    
    /// <summary>
    /// Placeholder tartalom a tartalom betöltődése előtt.
    /// Ha nem adunk meg, akkor egy alapértelmezett loading indicator jelenik meg.
    /// </summary>
    [Parameter]
    public RenderFragment? PlaceholderContent { get; set; }
    
    /// <summary>
    /// CSS osztály a containeren.
    /// </summary>
    [Parameter]
    public string? ContainerCssClass { get; set; }
    
    /// <summary>
    /// CSS stílus a containeren.
    /// </summary>
    [Parameter]
    public string? ContainerStyle { get; set; }
    
    /// <summary>
    /// Root margin az IntersectionObserver-hez.
    /// Meghatározza, hogy a viewport-tól mennyivel előbb kezdjen el betölteni.
    /// Alapértelmezett: "50px" - 50px-cel hamarabb kezdi el betölteni.
    /// </summary>
    [Parameter]
    public string RootMargin { get; set; } = "50px";
    
    /// <summary>
    /// Threshold az IntersectionObserver-hez (0-1 között).
    /// 0 = amikor legalább 1 pixel látszik, 1 = amikor teljesen látszik.
    /// Alapértelmezett: 0.01 - amikor legalább 1% látszik.
    /// </summary>
    [Parameter]
    public double Threshold { get; set; } = 0.01;
    
    /// <summary>
    /// Minimális magasság a placeholder-hez pixelben.
    /// Segít layout shift elkerülésében.
    /// </summary>
    [Parameter]
    public string MinHeight { get; set; } = "100px";
    
    /// <summary>
    /// Jelenjen-e meg loading indicator alapértelmezetten.
    /// </summary>
    [Parameter]
    public bool ShowLoadingIndicator { get; set; } = true;

    /// <summary>
    /// Force render - renderelje-e a tartalmat azonnal, IntersectionObserver nélkül.
    /// Hasznos, ha már be van töltve vagy nem szeretnénk lazy loading-ot használni.
    /// </summary>
    [Parameter]
    public bool ForceRender { get; set; } = false;

    /// <summary>
    /// Event, amely akkor hívódik meg, amikor a tartalom láthatóvá válik.
    /// </summary>
    [Parameter]
    public EventCallback OnContentVisible { get; set; }

    /// <summary>
    /// Belső tracking - a tartalom már renderelődött-e.
    /// </summary>
    public bool IsVisible { get; private set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", ContainerCssClass);
        builder.AddAttribute(2, "style", ContainerStyle);
        // The captured reference is only valid after the first render, which is why the observer
        // is set up in OnAfterRenderAsync.
        builder.AddElementReferenceCapture(3, value => _containerRef = value);

        // ForceRender shows the content regardless of IsVisible, even when the observer never
        // reports visibility.
        if (IsVisible || ForceRender)
        {
            builder.AddContent(4, ChildContent);
        }
        else if (PlaceholderContent != null)
        {
            // A custom placeholder replaces the default one, so MinHeight and ShowLoadingIndicator
            // have no effect when it is given.
            builder.AddContent(5, PlaceholderContent);
        }
        else
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "lazy-content-placeholder");
            // MinHeight is inserted as text, so it needs its unit, e.g. "100px" gives "min-height:
            // 100px;".
            builder.AddAttribute(8, "style", $"min-height: {MinHeight};");

            if (ShowLoadingIndicator)
            {
                builder.AddMarkupContent(9, "<div class=\"text-center py-3\"><div class=\"spinner-border text-primary\" role=\"status\"><span class=\"visually-hidden\">Betöltés...</span></div></div>");
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs once per instance; toggling ForceRender off later does not start an observer.
        if (firstRender && !ForceRender)
        {
            await InitializeObserverAsync();
        }
    }

    private async Task InitializeObserverAsync()
    {
        // Guards against registering the same container twice.
        if (_isObserverInitialized) return;

        try
        {
            // The .NET reference lets script call OnVisibilityChanged and is released in
            // DisposeAsync.
            _dotNetRef = DotNetObjectReference.Create(this);
            
            var isSupported = await JS.InvokeAsync<bool>(
                "lazyContentObserver.observe",
                _containerRef,
                _dotNetRef,
                RootMargin,
                Threshold);
            
            // Set before the visibility call so DisposeAsync unobserves even if what follows
            // throws.
            _isObserverInitialized = true;

            // Ha az observer nem támogatott, azonnal láthatóvá tesszük
            if (!isSupported && !IsVisible)
            {
                // Makes the content visible right after registration whenever the observe call
                // returns false, since no intersection callback will arrive.
                await OnVisibilityChanged(true);
            }
        }
        catch (JSException ex)
        {
            // Only JSException is caught; other failures, such as a disconnected circuit,
            // propagate.
            Console.WriteLine($"MgLazyLoadContent: Failed to initialize observer: {ex.Message}");
            // Fallback: ha nincs IO support, azonnal rendereljük
            IsVisible = true;
            // The fallback raises OnContentVisible just like a normal visibility change.
            await OnContentVisible.InvokeAsync();
            StateHasChanged();
        }
    }

    [JSInvokable]
    public async Task OnVisibilityChanged(bool isVisible)
    {
        // Repeated reports of the same state return early, so OnContentVisible fires once per
        // transition to visible.
        if (IsVisible == isVisible) return;

        IsVisible = isVisible;

        // Ha most látszóvá vált, értesítjük
        if (IsVisible)
        {
            // Raised before re-rendering, so the handler runs while the placeholder is still on
            // screen.
            await OnContentVisible.InvokeAsync();
        }

        // Needed because a call coming from script does not trigger a render on its own.
        StateHasChanged();
    }

    /// <summary>
    /// Manual trigger - ha a tartalom már látható, újra meghívja az OnContentVisible eseményt.
    /// </summary>
    public async Task TriggerContentVisibleAsync()
    {
        // Does nothing while the content is still hidden.
        if (IsVisible)
        {
            await OnContentVisible.InvokeAsync();
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Unobserve is only attempted when observe succeeded.
        if (_isObserverInitialized)
        {
            try
            {
                // Disposal errors are swallowed so that the .NET reference below is still
                // released.
                await JS.InvokeVoidAsync("lazyContentObserver.unobserve", _containerRef);
            }
            catch
            {
                // Ignore disposal errors
            }
        }

        // Null when the observer was never set up, for example with ForceRender.
        _dotNetRef?.Dispose();
    }
}
