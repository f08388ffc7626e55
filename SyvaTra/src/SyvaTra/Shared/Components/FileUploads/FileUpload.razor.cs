/*
 * Renders a drag-and-drop zone with a "Select File" button, plus a hidden DevExpress file input
 * that attaches to that zone and button by CSS selector. When files upload, each one is read fully
 * into memory and its bytes are passed to the OnFileUploaded callback. Accepted files are narrowed
 * by the extension and MIME lists and a 15,000,000-byte size cap.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SyvaTra.Shared.Components.FileUploads;

public class FileUpload : ComponentBase
{

#region private readonly fields

    /// <summary>
    /// Passed to the DxFileInput as AllowedFileExtensions, so it and the MIME list below both
    /// narrow which files are accepted.
    /// </summary>
    private readonly List<string> _allowedExtensions =
    [
        ".jpg", ".jpeg", ".gif", ".png", ".pdf", ".json"
    ];

    /// <summary>
    /// Passed as AcceptedFileTypes; keep it in step with the extension list so the two filters
    /// agree.
    /// </summary>
    private readonly List<string> _acceptedFileTypes =
    [
        "application/json", "application/pdf", "image/jpeg", "image/png", "image/gif"
    ];

#endregion private readonly fields

#region injects

    [Inject] private NavigationManager NavigationManager { get; set; } = null!;

#endregion injects

#region parameters
    /// <summary>
    /// Receives the complete contents of each uploaded file, one call per file; when it is null the
    /// file is still read, but its bytes are dropped.
    /// </summary>
    [Parameter] public Func<byte[], Task>? OnFileUploaded { get; set; }

    #endregion parameters

    #region private properties

    /// <summary>
    /// Not assigned anywhere in this class, so the file input gets Visible = false and is used only
    /// through the external button and drop zone.
    /// </summary>
    private bool UploadVisible { get; set; }
    private byte[]? FileBytes { get; set; }

    #endregion private properties

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The div id and the button id must match the selectors given to DxFileInput below;
        // changing one side alone disconnects the drop zone or the button.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", "overviewDemoDropZone");
        builder.AddAttribute(2, "class", "card custom-drop-zone rounded-3 w-100 m-0");
        builder.AddMarkupContent(3, "<span class=\"drop-file-icon mb-3\"></span>");
        builder.AddMarkupContent(4, "<span class=\"drop-file-label\">Drag and Drop File Here</span>");
        builder.AddMarkupContent(5, "<span class=\"m-1\">or</span>");

        builder.OpenComponent<DxButton>(6);
        builder.AddComponentParameter(7, "Id", "overviewDemoSelectButton");
        builder.AddComponentParameter(8, "CssClass", "m-1");
        builder.AddComponentParameter(9, "RenderStyle", ButtonRenderStyle.Secondary);
        builder.AddComponentParameter(10, "Text", "Select File");
        builder.CloseComponent();

        builder.CloseElement();

        builder.OpenComponent<DxFileInput>(12);
        builder.AddComponentParameter(13, "Visible", UploadVisible);
        builder.AddComponentParameter(14, "ExternalSelectButtonCssSelector", "#overviewDemoSelectButton");
        builder.AddComponentParameter(15, "ExternalDropZoneCssSelector", "#overviewDemoDropZone");
        builder.AddComponentParameter(16, "ExternalDropZoneDragOverCssClass", "custom-drop-zone-hover");
        // 15,000,000 bytes, the limit the "15 MB" note below refers to.
        builder.AddComponentParameter(17, "MaxFileSize", 15000000);
        builder.AddComponentParameter(18, "AllowedFileExtensions", _allowedExtensions);
        builder.AddComponentParameter(19, "AcceptedFileTypes", _acceptedFileTypes);
        builder.AddComponentParameter(20, "FilesUploading", EventCallback.Factory.Create<FilesUploadingEventArgs>(this, FilesUploading));
        builder.AddComponentParameter(21, "SelectedFilesChanged", EventCallback.Factory.Create<IEnumerable<UploadFileInfo>>(this, SelectedFilesChanged));
        builder.CloseComponent();

        builder.AddMarkupContent(23, "<div class=\"upload-validation-text info-text\">\r\n\tUploads are limited to a single file up to 15 MB.\r\n</div>");
    }
    
    protected void SelectedFilesChanged(IEnumerable<UploadFileInfo> files)
    {
    }

    /// <summary>
    /// Files are handled one at a time: each stream is opened with its own Size as the read limit,
    /// copied into a MemoryStream, and passed to the callback as an array before the next file
    /// starts; the stream is disposed when the loop iteration ends.
    /// </summary>
    protected async Task FilesUploading(FilesUploadingEventArgs args)
    {
        foreach (var i in args.Files)
        {
            using var stream = new MemoryStream();
            await i.OpenReadStream(i.Size).CopyToAsync(stream);

            if (OnFileUploaded != null)
            {
                await OnFileUploaded(stream.ToArray());
            }
        }
    }

    /// <summary>
    /// Resolves a relative path against the application's base URI and returns the full absolute
    /// form.
    /// </summary>
    protected string GetUploadUrl(string url) => NavigationManager.ToAbsoluteUri(url).AbsoluteUri;

}
