/*
 * Shipping record with a date, an optional licence plate, an all-measured flag with its optional
 * date, and its shipping documents.
 */
using TaldeLix.Interfaces.Entities;
using TaldeLix.Interfaces.TimeStampInfo;
using DraleLix.Common.Entities;

namespace DraleLix.Common.Interfaces;

public interface IShipping : IEntityInt, ITimeStampInfo
{
    public DateTime ShippingDate { get; set; }

    public string? LicencePlate { get; set; }
    public bool IsAllMeasured { get; set; }                 //Is Measured

    public DateTime? MeasuredDate { get; set; }             //Measured Date

    /// <summary>
    /// Navigation list holding the documents carried by this shipping.
    /// </summary>
    public List<ShippingDocument> ShippingDocuments { get; set; }
}
