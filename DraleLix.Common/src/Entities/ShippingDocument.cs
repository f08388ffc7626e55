/*
 * A shipping document in fbShippingDocument, owned by one partner, optionally attached to a
 * shipping, and parent of its shipping items and file links. LinqToDB associations join it up to
 * Partner and Shipping through its own foreign keys, and down to items and file links through
 * their ShippingDocumentId.
 */
using System.ComponentModel.DataAnnotations.Schema;
using DraleLix.Common.Dtos;
using DraleLix.Common.Interfaces;
using LinqToDB.Mapping;
using Mango.Nop.Core.Entities;

namespace DraleLix.Common.Entities;

[System.ComponentModel.DataAnnotations.Schema.Table("fbShippingDocument")]
[LinqToDB.Mapping.Table("fbShippingDocument")]
public class ShippingDocument : MgEntityBase, IShippingDocument
{
    public DateTime ShippingDate { get; set; } = DateTime.Now;
    /// <summary>
    /// Non-nullable, so every document must name a partner, while ShippingId is nullable and a
    /// document may exist before it is put on a shipping.
    /// </summary>
    public int PartnerId { get; set; }
    public int? ShippingId { get; set; }
    public string? DocumentIdNumber { get; set; }
    public string? PdfFileName { get; set; }
    public string? Country { get; set; }
    public int TotalPallets { get; set; }
    public bool IsAllMeasured { get; set; }
    public string? Comment { get; set; }

    #region LinqToDB

    /// <summary>
    /// Joins on ShippingId; with a null ShippingId this navigation stays null.
    /// </summary>
    [Association(OtherKey = nameof(Entities.Shipping.Id), ThisKey = nameof(ShippingId), CanBeNull = true)]
    public Shipping? Shipping { get; set; }

    [Association(OtherKey = nameof(Entities.Partner.Id), ThisKey = nameof(PartnerId), CanBeNull = true)]
    public Partner? Partner { get; set; }

    [Association(OtherKey = nameof(ShippingItem.ShippingDocumentId), ThisKey = nameof(Id), CanBeNull = true)]
    public List<ShippingItem>? ShippingItems { get; set; }
    
    [Association(OtherKey = nameof(DraleLix.Common.Entities.ShippingDocumentToFiles.ShippingDocumentId), ThisKey = nameof(Id), CanBeNull = true)]
    public List<ShippingDocumentToFiles>? ShippingDocumentToFiles { get; set; }

    #endregion

    [SkipValuesOnUpdate] public DateTime Created { get; set; }
    public DateTime Modified { get; set; }
}
