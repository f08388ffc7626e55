using Mango.Nop.Core.Entities;
using TaldeLix.Interfaces.Entities;
using DraleLix.Common.Interfaces;
using LinqToDB;
using LinqToDB.Mapping;
using System.ComponentModel.DataAnnotations.Schema;

namespace DraleLix.Common.Entities;

[LinqToDB.Mapping.Table(Name = DraleLixConstClient.ShippingItemPalletDbTableName)]
[System.ComponentModel.DataAnnotations.Schema.Table(DraleLixConstClient.ShippingItemPalletDbTableName)]
public class ShippingItemPallet : MeasuringItemPalletBase
{
    public string? EpcCode { get; set; }

    //N:1
    [LinqToDB.Mapping.Column(DraleLixConstClient.ShippingItemDbTableName + "Id"), Association(ThisKey = nameof(ForeignItemId), OtherKey = nameof(Id), IsBackReference = true)]
    [ForeignKey(nameof(ForeignItemId))]
    public ShippingItem? ShippingItem { get; set; }

    /// <summary>
    /// Clears only the back-reference to the parent item; the key in ForeignItemId is kept.
    /// </summary>
    public override void SetParentPropToNull()
    {
        ShippingItem = null;
    }
}
