/*
 * Business partner record with a required name, an optional tax and certification number and
 * address parts, plus the shipping documents that belong to it.
 */
using TaldeLix.Interfaces.Entities;
using TaldeLix.Interfaces.TimeStampInfo;
using DraleLix.Common.Entities;

namespace DraleLix.Common.Interfaces;

public interface IPartner : IEntityInt, ITimeStampInfo
{
    public string Name { get; set; }
    public string? TaxId { get; set; }                  //Adószám
    public string? CertificationNumber { get; set; }    //minősítési szám

    public string? PostalCode { get; set; }
    public string? Country { get; set; }
    public string? State { get; set; }
    public string? County { get; set; }
    public string? City { get; set; }
    public string? Street { get; set; }

    /// <summary>
    /// Navigation list holding the partner's shipping documents.
    /// </summary>
    public List<ShippingDocument> ShippingDocuments { get; set; }
}
