using LinqToDB.Mapping;
using Mango.Nop.Core.Entities;
using DraleLix.Common.Interfaces;
using TaldeLix.Interfaces.Entities;
using Mango.Nop.Core.Dtos;
using System.ComponentModel.DataAnnotations.Schema;

namespace DraleLix.Common.Entities;

/// <summary>
/// The parent key column is named from CoreConsts, not from DraleLixConstClient.
/// </summary>
[LinqToDB.Mapping.Table(Name = DraleLixConstClient.OrderItemPalletDbTableName)]
[System.ComponentModel.DataAnnotations.Schema.Table(DraleLixConstClient.OrderItemPalletDbTableName)]
public class OrderItemPallet : MeasuringItemPalletBase, IOrderItemPallet
{
    //N:1
    [LinqToDB.Mapping.Column(CoreConsts.OrderItemDbTableName + "Id"), Association(ThisKey = nameof(ForeignItemId), OtherKey = nameof(Id), IsBackReference = true)]
    [ForeignKey(nameof(ForeignItemId))]
    public OrderItem? OrderItem { get; set; }

    public override void SetParentPropToNull()
    {
        OrderItem = null;
    }
}
