/*
 * A weighed pallet of one order item. The base class supplies the weight rounding, the net-weight
 * formula and the validity rules, and this class adds the order-item key, an audit state and the
 * average weight per tray.
 */
using System.ComponentModel.DataAnnotations.Schema;
using DraleLix.Common.Dtos;
using DraleLix.Common.Enums;
using DraleLix.Common.Interfaces;
using LinqToDB.Mapping;
using Newtonsoft.Json;

namespace DraleLix.Common.Entities;

[System.ComponentModel.DataAnnotations.Schema.Table("fbOrderItemPallet")]
[LinqToDB.Mapping.Table("fbOrderItemPallet")]
public partial class OrderItemPallet: MeasuringItemPalletBase, IOrderItemPallet
{
    /// <summary>
    /// Stored in ForeignItemId, so it is the same value that SetForeignKey writes and ForeignKey
    /// reads.
    /// </summary>
    public int OrderItemId { get => ForeignItemId; set => ForeignItemId = value; }
    public int RevisorId { get; set; }
    public bool IsAudited => RevisorId > 0;
    
    #region LinqToDB

    [Association(OtherKey = nameof(OrderItemDto.Id), ThisKey = nameof(OrderItemId), CanBeNull = true)]
    public OrderItemDto? OrderItemDto { get; set; }

    #endregion

    #region Calculated properties

    /// <summary>
    /// A pallet with a revisor reads Audited even if it is not measured.
    /// </summary>
    [NotColumn, NotMapped, JsonIgnore, System.Text.Json.Serialization.JsonIgnore]
    public override MeasuringStatus MeasuringStatus => IsAudited ? MeasuringStatus.Audited : base.MeasuringStatus;

    #endregion

    #region Methods

    public override double CalculateNetWeight()
    {
        return base.CalculateNetWeight();
    }

    public override bool IsValidSafeMeasuringValues()
    {
        return OrderItemId > 0 && base.IsValidSafeMeasuringValues();
    }

    /// <summary>
    /// Example: gross 121, pallet 20, tare 0.5 and 10 trays give net 96.0 and average 9.6. Zero
    /// trays gives infinity or NaN rather than an exception.
    /// </summary>
    [NotColumn, NotMapped, JsonIgnore, System.Text.Json.Serialization.JsonIgnore]
    public double AverageWeight => double.Round(NetWeight / TrayQuantity, 1);

    public override bool IsValidMeasuringValues(bool isMeasurable)
    {
        return OrderItemId > 0 && base.IsValidMeasuringValues(isMeasurable);
    }

    public override void SetParentPropToNull()
    {
        OrderItemDto = null;
        OrderItem = null;
    }

    #endregion
}
