using DraleLix.Common;
using Microsoft.AspNetCore.Components;

namespace SyvaTra.Shared.Components.Grids.ShippingDocuments;

/// <summary>
/// Iframe wrapper az AI feldolgozási ablak számára.
/// Az AiProcessForm a /admin/filemanager/imagetextextraction route-on renderelődik.
/// </summary>
public class AiProcessFormTemplate : ComponentBase
{
    /// <summary>
    /// This page is shown in the iframe and is built from the shared client base URL.
    /// </summary>
    public string baseUrl = $"{DraleLixConstClient.BaseUrl}/Admin/FileManager/ImageTextExtraction";

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // HTML iframe elem
        __builder.OpenElement(0, "iframe");
        // Az atributumok felvétele
        __builder.AddAttribute(1, "src", baseUrl);
        __builder.AddAttribute(2, "title", "Ai process form");
        // The iframe fills its container. The 100% height only works if the container itself has a
        // height.
        __builder.AddAttribute(3, "width", "100%");
        __builder.AddAttribute(4, "height", "100%");
        __builder.CloseElement();
    }
}
