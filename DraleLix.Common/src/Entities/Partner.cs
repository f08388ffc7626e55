/*
 * Partner record in fbPartner holding a name, tax and certification numbers and a postal address,
 * with a LinqToDB link to the shipping documents issued for it.
 */
using System.ComponentModel.DataAnnotations.Schema;
using DraleLix.Common.Interfaces;
using LinqToDB.Mapping;
using Mango.Nop.Core.Entities;

namespace DraleLix.Common.Entities;

[System.ComponentModel.DataAnnotations.Schema.Table("fbPartner")]
[LinqToDB.Mapping.Table("fbPartner")]
public class Partner : MgEntityBase, IPartner
{
    public string? Name { get; set; }
    public string? TaxId { get; set; }
    public string? CertificationNumber { get; set; }
    public string? PostalCode { get; set; }
    public string? Country { get; set; }
    public string? State { get; set; }
    public string? County { get; set; }
    public string? City { get; set; }
    public string? Street { get; set; }

    #region LinqToDB

    /// <summary>
    /// One-to-many join on ShippingDocument.PartnerId = Id; the list is filled only when a query
    /// loads the association, otherwise it stays null.
    /// </summary>
    [Association(OtherKey = nameof(ShippingDocument.PartnerId), ThisKey = nameof(Id), CanBeNull = true)]
    public List<ShippingDocument>? ShippingDocuments { get; set; }

    #endregion

    [SkipValuesOnUpdate] public DateTime Created { get; set; }
    public DateTime Modified { get; set; }
}
