/*
 * One shipment in fbShipping with its date, licence plate, cargo company and measuring state,
 * grouping the shipping documents whose ShippingId points at it.
 */
using System.ComponentModel.DataAnnotations.Schema;
using TaldeLix.Interfaces.EntityComment;
using DraleLix.Common.Dtos;
using DraleLix.Common.Interfaces;
using LinqToDB.Mapping;
using Mango.Nop.Core.Entities;

namespace DraleLix.Common.Entities;

[System.ComponentModel.DataAnnotations.Schema.Table("fbShipping")]
[LinqToDB.Mapping.Table("fbShipping")]
public class Shipping : MgEntityBase, IShipping
{
    /// <summary>
    /// Defaults to the local clock at construction, so a shipping that is never given a date
    /// carries its creation moment.
    /// </summary>
    public DateTime ShippingDate { get; set; } = DateTime.Now;
    public string Comment { get; set; } = string.Empty;
    public string? LicencePlate { get; set; }
    public bool IsAllMeasured { get; set; }
    public string? CargoCompany { get; set; }
    public DateTime? MeasuredDate { get; set; }

    #region LinqToDB

    /// <summary>
    /// Filled only when a query loads it; otherwise null.
    /// </summary>
    [Association(ThisKey = nameof(Id), OtherKey = nameof(ShippingDocument.ShippingId), CanBeNull = true)]
    public List<ShippingDocument>? ShippingDocuments { get; set; }

    #endregion

    [SkipValuesOnUpdate] public DateTime Created { get; set; }
    public DateTime Modified { get; set; }
}
