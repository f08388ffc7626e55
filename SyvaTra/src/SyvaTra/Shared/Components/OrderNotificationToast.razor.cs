/*
 * Renders the body of an order notification toast by building the Blazor render tree by hand. The
 * output is an inline style block, then a wrapper div holding the message, then optional rows for
 * the order number and the receipt date. Each optional row is emitted only when its parameter has
 * a value.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SyvaTra.Shared.Components;

public class OrderNotificationToast : ComponentBase
{
    /// <summary>
    /// This style block is emitted as raw markup on every render of each instance, and all its
    /// selectors are scoped under the order-notification-toast class.
    /// </summary>
    private const string ToastStyles =
        "<style>\r\n    .order-notification-toast {\r\n        padding: 4px;\r\n    }\r\n\r\n" +
        "        .order-notification-toast .message {\r\n            font-weight: 600;\r\n            margin-bottom: 8px;\r\n            font-size: 14px;\r\n        }\r\n\r\n" +
        "        .order-notification-toast .order-info {\r\n            margin-bottom: 4px;\r\n            font-size: 13px;\r\n        }\r\n\r\n" +
        "        .order-notification-toast .label {\r\n            color: #666;\r\n            margin-right: 4px;\r\n        }\r\n\r\n" +
        "        .order-notification-toast .order-number {\r\n            font-weight: bold;\r\n            color: #0066cc;\r\n        }\r\n\r\n" +
        "        .order-notification-toast .date {\r\n            font-weight: 500;\r\n        }\r\n</style>\r\n\r\n";

    [Parameter] public string? OrderNumber { get; set; }
    
    [Parameter] public DateTime? DateOfReceipt { get; set; }

    [Parameter] public string Message { get; set; } = string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals tied to source position, so Blazor's diff can match
        // frames between renders even when a conditional block below is skipped.
        builder.AddMarkupContent(0, ToastStyles);

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "order-notification-toast");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "message");
        builder.AddContent(5, Message);
        builder.CloseElement();

        // A null or empty order number leaves out the whole row, label included.
        if (!string.IsNullOrEmpty(OrderNumber))
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "order-info");
            builder.AddMarkupContent(8, "<span class=\"label\">Rendelés:</span>\r\n            ");
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", "order-number");
            // The hash is a separate frame, so an OrderNumber of "123" shows as "#123".
            builder.AddContent(11, "#");
            builder.AddContent(12, OrderNumber);
            builder.CloseElement();
            builder.CloseElement();
        }

        if (DateOfReceipt.HasValue)
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "order-info");
            builder.AddMarkupContent(15, "<span class=\"label\">Átvétel:</span>\r\n            ");
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "date");
            // The pattern uses a 24-hour clock and drops seconds.
            builder.AddContent(18, DateOfReceipt.Value.ToString("yyyy-MM-dd HH:mm"));
            builder.CloseElement();
            builder.CloseElement();
        }

        // Closes the outer wrapper div opened with sequence 1.
        builder.CloseElement();
    }
}
