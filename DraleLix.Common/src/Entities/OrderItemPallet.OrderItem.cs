using LinqToDB.Mapping;
using Nop.Core.Domain.Orders;
using System.ComponentModel.DataAnnotations.Schema;

namespace DraleLix.Common.Entities;

/// <summary>
/// The parent order item as the shop's entity; OrderItemPallet.cs holds the rest of the class.
/// </summary>
public partial class OrderItemPallet
{
    //N:1
    [Association(ThisKey = nameof(OrderItemId), OtherKey = nameof(OrderItem.Id), CanBeNull = true)]
    [ForeignKey(nameof(ForeignItemId))]
    public OrderItem? OrderItem { get; set; }
}
