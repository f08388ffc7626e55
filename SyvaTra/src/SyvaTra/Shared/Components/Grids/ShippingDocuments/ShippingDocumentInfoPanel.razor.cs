/*
 * Shows extra detail for a shipping document or shipping item selected in a grid info panel. In
 * view mode, a document gets a table of its items with totals, and a lazily loaded footer under
 * the panel holds a PDF container. When the selected row changes, OnDataItemChangedAsync finds the
 * owning document and, if it has linked files, stores a PDF path. OnPdfContainerVisibleAsync then
 * asks JavaScript's pdfViewer.renderPdfs to draw that path into the container. The two handlers
 * share _currentPdfToRender and the captured _lazyContentRef.
 */
using TaldeLix.Blazor.Components.Components;
using TaldeLix.Blazor.Components.Components.Grids;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using DraleLix.Common.Entities;

namespace SyvaTra.Shared.Components.Grids.ShippingDocuments;

public class GridShippingDocumentInfoPanel : ComponentBase
{
    /// <summary>
    /// Used only to call pdfViewer.renderPdfs.
    /// </summary>
    [Inject] private IJSRuntime JS { get; set; } = null!;
    /// <summary>
    /// Captured when the footer renders; until then it is null, which makes OnDataItemChangedAsync
    /// skip the PDF step.
    /// </summary>
    private MgLazyLoadContent? _lazyContentRef;
    /// <summary>
    /// Written when a row changes and read when the container becomes visible; it is only replaced
    /// when a document with files is selected.
    /// </summary>
    private string? _currentPdfToRender;
    /// <summary>
    /// File names the preview picks from; OnDataItemChangedAsync adds the path prefix.
    /// </summary>
    private readonly string[] _pdfFiles =
{
    "1_Albaran_AH25007715.pdf",
    "2_BANK  FRA.pdf",
    "3_BP-30M35_20251113_163816.pdf"
};
    /// <summary>
    /// The most recently picked name, used only to build the path.
    /// </summary>
    private string? _randomPdf;
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MgGridInfoPanel>(0);
        // The panel calls OnDataItemChangedAsync with each newly shown data item.
        __builder.AddComponentParameter(1, "OnDataItemChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<object>(this, OnDataItemChangedAsync)));
        __builder.AddAttribute(2, "AfterColumnsTemplate", (RenderFragment<InfoPanelContext>)((InfoPanelContext ctx) => (RenderFragment)delegate (RenderTreeBuilder __builder2)
                {
                    // Rows of any other type get no extra content.
                    if (!(ctx.DataItem is ShippingDocument) && !(ctx.DataItem is ShippingItem))
                    {
                        return;
                    }

                    if (ctx is not null)
                    {
                        // Only a document in view mode gets the table; a ShippingItem row, or any
                        // row in edit mode, renders nothing here.
                        if (ctx.DataItem is ShippingDocument shippingDocument && !ctx.IsEditMode)
                        {
                            // A document just added holds no item list yet.
                            var shippingItems = shippingDocument.ShippingItems ?? [];
                            __builder2.OpenElement(3, "table");
                            __builder2.AddAttribute(4, "class", "table table-sm table-bordered table-striped");
                            __builder2.AddAttribute(5, "style", "margin-top: 35px;");
                            // Six columns: four fixed 65px number columns and a 25% product-name
                            // column, with the first column taking the remaining width.
                            __builder2.AddMarkupContent(6, "<colgroup><col style=\"width: auto;\">\r\n\t\t\t\t\t<col style=\"width: 25%;\">\r\n\t\t\t\t\t<col style=\"width: 65px;\">\r\n\t\t\t\t\t<col style=\"width: 65px;\">\r\n\t\t\t\t\t<col style=\"width: 65px;\">\r\n\t\t\t\t\t<col style=\"width: 65px;\"></colgroup>\r\n\t\t\t\t");
                            __builder2.AddMarkupContent(7, "<thead class=\"table-light\"><tr><th>Név a dokumentumon</th>\r\n\t\t\t\t\t\t<th>Termék neve</th>\r\n\t\t\t\t\t\t<th>Rakl.</th>\r\n\t\t\t\t\t\t<th class=\"text-end\">Menny.</th>\r\n\t\t\t\t\t\t<th class=\"text-end\">Net.súly</th>\r\n\t\t\t\t\t\t<th class=\"text-end\">Br.súly</th></tr></thead>\r\n\t\t\t\t");
                            __builder2.OpenElement(8, "tbody");
                            // One table row per item, in the list's order.
                            foreach (ShippingItem shippingItem in shippingItems)
                            {
                                __builder2.OpenElement(9, "tr");
                                __builder2.OpenElement(10, "td");
                                __builder2.AddContent(11, shippingItem.NameOnDocument);
                                __builder2.CloseElement();
                                __builder2.AddMarkupContent(12, "\r\n\t\t\t\t\t\t\t");
                                __builder2.OpenElement(13, "td");
                                __builder2.AddContent(14, shippingItem.ProductName);
                                __builder2.CloseElement();
                                __builder2.AddMarkupContent(15, "\r\n\t\t\t\t\t\t\t");
                                __builder2.OpenElement(16, "td");
                                __builder2.AddAttribute(17, "class", "text-end");
                                __builder2.AddContent(18, shippingItem.PalletsOnDocument);
                                __builder2.CloseElement();
                                __builder2.AddMarkupContent(19, "\r\n\t\t\t\t\t\t\t");
                                __builder2.OpenElement(20, "td");
                                __builder2.AddAttribute(21, "class", "text-end");
                                __builder2.AddContent(22, shippingItem.QuantityOnDocument);
                                __builder2.CloseElement();
                                __builder2.AddMarkupContent(23, "\r\n\t\t\t\t\t\t\t");
                                __builder2.OpenElement(24, "td");
                                __builder2.AddAttribute(25, "class", "text-end");
                                __builder2.AddContent(26, shippingItem.NetWeightOnDocument);
                                __builder2.CloseElement();
                                __builder2.AddMarkupContent(27, "\r\n\t\t\t\t\t\t\t");
                                __builder2.OpenElement(28, "td");
                                __builder2.AddAttribute(29, "class", "text-end");
                                __builder2.AddContent(30, shippingItem.GrossWeightOnDocument);
                                __builder2.CloseElement();
                                __builder2.CloseElement();
                            }

                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(31, "\r\n\t\t\t\t");
                            __builder2.OpenElement(32, "tfoot");
                            __builder2.AddAttribute(33, "class", "table-light fw-bold");
                            __builder2.OpenElement(34, "tr");
                            // The footer row sums each numeric column over the same items; with no
                            // items, every total is 0.
                            __builder2.AddMarkupContent(35, "<td>TOTAL:</td>\r\n\t\t\t\t\t\t<td></td>\r\n\t\t\t\t\t\t");
                            __builder2.OpenElement(36, "td");
                            __builder2.AddAttribute(37, "class", "text-end");
                            __builder2.AddContent(38, shippingItems.Sum((ShippingItem x) => x.PalletsOnDocument));
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(39, "\r\n\t\t\t\t\t\t");
                            __builder2.OpenElement(40, "td");
                            __builder2.AddAttribute(41, "class", "text-end");
                            __builder2.AddContent(42, shippingItems.Sum((ShippingItem x) => x.QuantityOnDocument));
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(43, "\r\n\t\t\t\t\t\t");
                            __builder2.OpenElement(44, "td");
                            __builder2.AddAttribute(45, "class", "text-end");
                            // Weights are rounded to one decimal; for example, 10.26 and 4.5 sum
                            // to 14.76 and show as 14.8. Pallet and quantity totals are shown
                            // unrounded.
                            __builder2.AddContent(46, double.Round(shippingItems.Sum((ShippingItem x) => x.NetWeightOnDocument), 1));
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(47, "\r\n\t\t\t\t\t\t");
                            __builder2.OpenElement(48, "td");
                            __builder2.AddAttribute(49, "class", "text-end");
                            __builder2.AddContent(50, double.Round(shippingItems.Sum((ShippingItem x) => x.GrossWeightOnDocument), 1));
                            __builder2.CloseElement();
                            __builder2.CloseElement();
                            __builder2.CloseElement();
                            __builder2.CloseElement();
                        }
                    }
                    return;
                } as Microsoft.AspNetCore.Components.RenderFragment));
        // The preview of the document's file, below the panel whichever row is shown, so it is in
        // place before the first row is picked: pdfViewer.renderPdfs fills pdfContainer once the
        // container is visible and a path has been chosen.
        __builder.AddAttribute(51, "FooterTemplate", (RenderFragment<InfoPanelContext>)(_ => footer =>
        {
            // OnContentVisible calls OnPdfContainerVisibleAsync, which renders the stored path
            // into pdfContainer.
            footer.OpenComponent<MgLazyLoadContent>(52);
            footer.AddComponentParameter(53, "OnContentVisible", EventCallback.Factory.Create(this, OnPdfContainerVisibleAsync));
            footer.AddComponentParameter(54, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(55, "<div id=\"pdfContainer\"></div>")));
            // Captured so OnDataItemChangedAsync can check visibility and trigger the render.
            footer.AddComponentReferenceCapture(56, value => _lazyContentRef = (MgLazyLoadContent)value);
            footer.CloseComponent();
        }));
        __builder.CloseComponent();
    }

    /// <summary>
    /// Adds nothing to the base initialization.
    /// </summary>
    protected override void OnInitialized()
    {
        base.OnInitialized();
    }

    /// <summary>
    /// Resolves the shipping document behind the new row and, when it has linked files, chooses a
    /// PDF path and renders it at once if the container is already visible.
    /// </summary>
    private async Task OnDataItemChangedAsync(object dataItem)
    {
        if (!(dataItem is ShippingDocument) && !(dataItem is ShippingItem))
        {
            return;
        }

        ShippingDocument? header = null;
        if (dataItem is ShippingItem item)
        {
            // An item row uses its parent document, which can be null; a null document ends the
            // handler.
            header = item.ShippingDocument;
        }
        else
        {
            header = dataItem as ShippingDocument;
        }

        if (header == null)
        {
            return;
        }

        // A null file list makes ?.Count > 0 false, so documents without files leave the previous
        // path in place.
        if (_lazyContentRef is not null && header.ShippingDocumentToFiles?.Count > 0)
        {
            // 1. Véletlenszerűen kiválasztjuk az egyiket
            _randomPdf = _pdfFiles[System.Random.Shared.Next(_pdfFiles.Length)];

            // 2. Összerakjuk a tényleges elérési utat (fontos a Shared prefix!)
            _currentPdfToRender = "_content/SyvaTra.Shared/uploads/" + _randomPdf;

            // 3. Trigger és render
            if (_lazyContentRef?.IsVisible == true)
            {
                await _lazyContentRef.TriggerContentVisibleAsync();
            }
        }
    }

    /// <summary>
    /// Renders the stored path, if any, into pdfContainer; if no path has been chosen yet, it does
    /// nothing.
    /// </summary>
    private async Task OnPdfContainerVisibleAsync()
    {
        if (!string.IsNullOrEmpty(_currentPdfToRender))
        {
            // renderPdfs takes a list, so the single path is wrapped in a one-item array.
            string[] pdfList = [_currentPdfToRender];

            await JS.InvokeVoidAsync("pdfViewer.renderPdfs", "pdfContainer", pdfList);
        }
    }
}
