namespace DraleLix.Common;

/// <summary>
/// Represents the type of a document.
/// 
/// WARNING: This entity is used in the ShippingDocumentToFiles table.
/// Ht ide mér nem gondoltam, hogy ez az enum egyszer atarolodik az adatbazisban...
/// </summary>
public enum DocumentType
{
    /// <summary>
    /// Values are persisted in ShippingDocumentToFiles, so existing numbers must not be renumbered.
    /// </summary>
    NotSet = 0,
    Unknown = 5,

    ShippingDocument = 10,
    OrderConfirmation = 15,
    Invoice = 20,
}
