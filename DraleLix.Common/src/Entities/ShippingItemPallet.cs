/*
 * A weighed pallet of one shipping item. It keeps the base net-weight formula and validity rules
 * unchanged, apart from the shipping-item key and its association.
 */
using System.ComponentModel.DataAnnotations.Schema;
using DraleLix.Common.Interfaces;
using LinqToDB.Mapping;
using Mango.Nop.Core.Entities;

namespace DraleLix.Common.Entities;

[System.ComponentModel.DataAnnotations.Schema.Table("fbShippingItemPallet")]
[LinqToDB.Mapping.Table("fbShippingItemPallet")]
public partial class ShippingItemPallet : MeasuringItemPalletBase, IShippingItemPallet
{
    /// <summary>
    /// Backed by ForeignItemId, the value that SetForeignKey sets and ForeignKey returns.
    /// </summary>
    public int ShippingItemId { get => ForeignItemId; set => ForeignItemId = value; }

    #region LinqToDB

    [Association(OtherKey = nameof(ShippingItem.Id), ThisKey = nameof(ShippingItemId), CanBeNull = true)]//Reverse! Same as many to many
    public ShippingItem? ShippingItem { get; set; }

    #endregion

    public override double CalculateNetWeight()
    {
        return base.CalculateNetWeight();
    }

    /// <summary>
    /// Both validity checks first require a positive ShippingItemId, so a pallet not attached to a
    /// shipping item never counts as valid.
    /// </summary>
    public override bool IsValidSafeMeasuringValues()
    {
        return ShippingItemId > 0 && base.IsValidSafeMeasuringValues();
    }

    public override bool IsValidMeasuringValues(bool isMeasurable)
    {
        return ShippingItemId > 0 && base.IsValidMeasuringValues(isMeasurable);
    }

    public override void SetParentPropToNull()
    {
        ShippingItem = null;
    }
}
