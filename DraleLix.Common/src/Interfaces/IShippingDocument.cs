using TaldeLix.Interfaces.Entities;
using TaldeLix.Interfaces.TimeStampInfo;
using DraleLix.Common.Entities;

namespace DraleLix.Common.Interfaces;

/// <summary>
/// Shipping document from a partner, optionally attached to a shipment.
/// </summary>
public interface IShippingDocument : IEntityInt, ITimeStampInfo
{
    int PartnerId { get; set; }
    /// <summary>
    /// Null while the document belongs to no shipment.
    /// </summary>
    int? ShippingId { get; set; }

    /// <summary>
    /// Number printed on the document, separate from the row Id.
    /// </summary>
    string DocumentIdNumber { get; set; }    //Document Id number
    string? PdfFileName { get; set; }        //PDF file name
    DateTime ShippingDate { get; set; }         //Ship
    string? Country { get; set; }               //Country

    int TotalPallets { get; set; }              //Total pallets
    bool IsAllMeasured { get; set; }            //Is Measured
    string? Comment { get; set; }               //Comment

    Partner? Partner { get; set; }
    Shipping? Shipping { get; set; }
    List<ShippingItem> ShippingItems { get; set; }
    /// <summary>
    /// Attached files, each tagged with a DocumentType.
    /// </summary>
    List<ShippingDocumentToFiles> ShippingDocumentToFiles { get; set; } //Shipping document file attachments
}
