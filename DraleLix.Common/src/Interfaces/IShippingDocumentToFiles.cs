using TaldeLix.Interfaces.Entities;
using TaldeLix.Interfaces.TimeStampInfo;
using DraleLix.Common.Entities;

namespace DraleLix.Common.Interfaces;

/// <summary>
/// Link row between a shipping document and a stored file.
/// </summary>
public interface IShippingDocumentToFiles : IEntityInt, ITimeStampInfo
{
    int FilesId { get; set; }
    int ShippingDocumentId { get; set; }

    /// <summary>
    /// Stored in the database, so enum values must stay stable.
    /// </summary>
    DocumentType DocumentType { get; set; }

    /// <summary>
    /// Az adott szállítólevélhez tartozó dokumentum.
    /// </summary>
    Files? ShippingDocumentFile { get; set; } //Shipping document file

    ShippingDocument ShippingDocument { get; set; } //Shipping document
}
