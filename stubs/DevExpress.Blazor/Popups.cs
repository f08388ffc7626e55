// Stand-in for the UI component vendor's Blazor library: window, toast, message boxes through
// IDialogService and DxDialogProvider, and the file input.
using DevExpress.Blazor.Base;
using DevExpress.Blazor.Internal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace DevExpress.Blazor;

/// <summary>
/// Imitates the vendor's Blazor popups with plain HTML. DxWindow, DxToast and DxDialogProvider
/// render only while shown. DialogService passes each AlertAsync or ConfirmAsync call to a
/// DxDialogProvider through its Changed event, and the returned task completes when OK or Cancel is
/// clicked; opening a new box completes the previous one's task with false. DxFileInput wraps the
/// framework's InputFile: it drops chosen files that are over MaxFileSize or not in
/// AllowedFileExtensions, then raises its callbacks, and its drop-zone parameters have no effect.
/// DxToastProvider and ToastNotificationService only hold their settings and add no behaviour of
/// their own.
/// </summary>
public class WindowClosingEventArgs { }

/// <summary>Shows its header and body while Visible.</summary>
public class DxWindow : DxComponentBase
{
    [Parameter] public bool Visible { get; set; }
    [Parameter] public EventCallback<bool> VisibleChanged { get; set; }
    [Parameter] public EventCallback<WindowClosingEventArgs> Closing { get; set; }
    [Parameter] public string? HeaderText { get; set; }
    [Parameter] public string? Width { get; set; }
    [Parameter] public string? Height { get; set; }
    [Parameter] public bool ShowHeader { get; set; } = true;
    [Parameter] public bool ShowCloseButton { get; set; }
    [Parameter] public bool ShowFooter { get; set; }
    [Parameter] public bool AllowResize { get; set; }
    [Parameter] public bool CloseOnEscape { get; set; }
    [Parameter] public SizeMode SizeMode { get; set; }
    [Parameter] public RenderFragment<object>? BodyContentTemplate { get; set; }

    public Task ShowAsync() => SetVisibleAsync(true);

    public async Task CloseAsync()
    {
        await Closing.InvokeAsync(new());
        await SetVisibleAsync(false);
    }

    async Task SetVisibleAsync(bool visible)
    {
        Visible = visible;
        await VisibleChanged.InvokeAsync(visible);
        await InvokeAsync(StateHasChanged);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!Visible) return;
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "role", "dialog");
        builder.AddAttribute(2, "style", $"width:{Width};height:{Height};overflow:auto");
        if (ShowHeader)
        {
            builder.OpenElement(3, "div");
            builder.AddContent(4, HeaderText);
            if (ShowCloseButton) DxInput.Button(builder, 5, "×", EventCallback.Factory.Create(this, CloseAsync));
            builder.CloseElement();
        }
        builder.AddContent(6, BodyContentTemplate?.Invoke(this));
        builder.CloseElement();
    }
}

/// <summary>Shows Title and its content from Show until its close button is clicked.</summary>
public class DxToast : DxComponentBase
{
    [Parameter] public string? Title { get; set; }
    [Parameter] public string? ProviderName { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    bool _shown;

    public void Show()
    {
        _shown = true;
        InvokeAsync(StateHasChanged);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!_shown) return;
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "role", "alert");
        builder.OpenElement(2, "strong");
        builder.AddContent(3, Title);
        builder.CloseElement();
        DxInput.Button(builder, 4, "×", EventCallback.Factory.Create(this, () => _shown = false));
        builder.AddContent(5, ChildContent);
        builder.CloseElement();
    }
}

/// <summary>Settings of the toasts that name it; each toast renders where it is declared.</summary>
public class DxToastProvider : DxComponentBase
{
    [Parameter] public string? Name { get; set; }
    [Parameter] public int MaxToastCount { get; set; }
    [Parameter] public TimeSpan DisplayTime { get; set; }
    [Parameter] public bool FreezeOnClick { get; set; }
    [Parameter] public bool ShowCloseButton { get; set; }
    [Parameter] public ToastAnimationType AnimationType { get; set; }
    [Parameter] public HorizontalAlignment HorizontalAlignment { get; set; }
    [Parameter] public VerticalEdge VerticalAlignment { get; set; }
    [Parameter] public ToastRenderStyle RenderStyle { get; set; }
}

public interface IToastNotificationService { }

public class ToastNotificationService : IToastNotificationService { }

public class MessageBoxOptions
{
    public string? Title { get; set; }
    public string? Text { get; set; }
    public MessageBoxRenderStyle RenderStyle { get; set; }
    public bool ShowIcon { get; set; }
}

public interface IDialogService
{
    Task AlertAsync(MessageBoxOptions options);
    Task<bool> ConfirmAsync(MessageBoxOptions options);
}

/// <summary>Holds the open message box until the person clicks OK (true) or Cancel (false) in a DxDialogProvider.</summary>
public class DialogService : IDialogService
{
    TaskCompletionSource<bool>? _result;
    internal MessageBoxOptions? Open { get; private set; }
    internal bool IsConfirm { get; private set; }
    internal event Action? Changed;

    public Task AlertAsync(MessageBoxOptions options) => ShowAsync(options, false);
    public Task<bool> ConfirmAsync(MessageBoxOptions options) => ShowAsync(options, true);

    Task<bool> ShowAsync(MessageBoxOptions options, bool confirm)
    {
        _result?.TrySetResult(false);
        _result = new(TaskCreationOptions.RunContinuationsAsynchronously);
        (Open, IsConfirm) = (options, confirm);
        Changed?.Invoke();
        return _result.Task;
    }

    internal void Close(bool result)
    {
        Open = null;
        Changed?.Invoke();
        _result?.TrySetResult(result);
    }
}

public class DxDialogProvider : DxComponentBase, IDisposable
{
    [Inject] IDialogService DialogService { get; set; } = null!;

    DialogService? Service => DialogService as DialogService;

    protected override void OnInitialized()
    {
        if (Service != null) Service.Changed += Changed;
    }

    void Changed() => InvokeAsync(StateHasChanged);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Service?.Open is not { } options) return;
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "role", "alertdialog");
        builder.AddAttribute(2, "class", options.RenderStyle.ToString().ToLowerInvariant());
        builder.OpenElement(3, "h5");
        builder.AddContent(4, options.Title);
        builder.CloseElement();
        builder.OpenElement(5, "p");
        builder.AddContent(6, options.Text);
        builder.CloseElement();
        DxInput.Button(builder, 7, "OK", EventCallback.Factory.Create(this, () => Service.Close(true)));
        if (Service.IsConfirm) DxInput.Button(builder, 8, "Cancel", EventCallback.Factory.Create(this, () => Service.Close(false)));
        builder.CloseElement();
    }

    public void Dispose()
    {
        if (Service != null) Service.Changed -= Changed;
    }
}

public class UploadFileInfo(IBrowserFile file)
{
    public long Size => file.Size;
    public Stream OpenReadStream(long maxAllowedSize) => file.OpenReadStream(maxAllowedSize);
}

public class FilesUploadingEventArgs(IReadOnlyList<UploadFileInfo> files)
{
    public IReadOnlyList<UploadFileInfo> Files => files;
}

/// <summary>
/// A file input (shown while Visible, or when an outside select button is named, since the
/// stand-in cannot hook that button); chosen files within MaxFileSize and AllowedFileExtensions
/// raise SelectedFilesChanged and FilesUploading.
/// </summary>
public class DxFileInput : DxComponentBase
{
    [Parameter] public bool Visible { get; set; } = true;
    [Parameter] public int MaxFileSize { get; set; }
    [Parameter] public IEnumerable<string>? AllowedFileExtensions { get; set; }
    [Parameter] public IEnumerable<string>? AcceptedFileTypes { get; set; }
    [Parameter] public string? ExternalSelectButtonCssSelector { get; set; }
    [Parameter] public string? ExternalDropZoneCssSelector { get; set; }
    [Parameter] public string? ExternalDropZoneDragOverCssClass { get; set; }
    [Parameter] public EventCallback<IEnumerable<UploadFileInfo>> SelectedFilesChanged { get; set; }
    [Parameter] public EventCallback<FilesUploadingEventArgs> FilesUploading { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!Visible && ExternalSelectButtonCssSelector == null) return;
        builder.OpenComponent<InputFile>(0);
        builder.AddComponentParameter(1, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, ChangedAsync));
        builder.AddAttribute(2, "accept", string.Join(",", AcceptedFileTypes ?? AllowedFileExtensions ?? []));
        builder.CloseComponent();
    }

    async Task ChangedAsync(InputFileChangeEventArgs e)
    {
        var files = e.GetMultipleFiles()
            .Where(f => (MaxFileSize <= 0 || f.Size <= MaxFileSize)
                && AllowedFileExtensions?.Contains(Path.GetExtension(f.Name), StringComparer.OrdinalIgnoreCase) != false)
            .Select(f => new UploadFileInfo(f)).ToList();
        await SelectedFilesChanged.InvokeAsync(files);
        if (files.Count > 0) await FilesUploading.InvokeAsync(new(files));
    }
}
