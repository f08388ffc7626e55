/*
 * An order is filled in two steps: the override copies the Order's scalar columns after the base
 * copy, and the two-argument overload then attaches item DTOs that the caller built beforehand.
 * Customer and OrderItemDtos are LinqToDB associations that a query can load by key, while neither
 * copy method sets OrderNotes. The status enums are neither columns nor JSON, so only the Id ints
 * are stored and sent.
 */
using LinqToDB.Mapping;
using Mango.Nop.Core.Interfaces;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;

namespace Mango.Nop.Core.Dtos;

/// <summary>
/// Transfer copy of an order with its customer, notes and item DTOs. The status enums read and
/// write the stored *Id ints.
/// </summary>
public abstract class MgOrderDto<TOrderItemDto, TProductDto> : ModelDtoBase<Order>, IMgOrderDto<TOrderItemDto, TProductDto>
    where TOrderItemDto : IMgOrderItemDto<TProductDto>
    where TProductDto : IMgProductDto
{
    public Guid OrderGuid { get; set; }
    public int StoreId { get; set; }
    public int CustomerId { get; set; }
    public int OrderStatusId { get; set; }
    public int ShippingStatusId { get; set; }
    public decimal OrderDiscount { get; set; }
    public decimal OrderTotal { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    public DateTime? PaidDateUtc { get; set; }
    public string? ShippingMethod { get; set; }
    public string? CustomOrderNumber { get; set; }
    public string? CustomValuesXml { get; set; }
    public bool Deleted { get; set; }

    /// <summary>
    /// The cast does no range check, so an OrderStatusId with no named OrderStatus member reads
    /// back as that bare number.
    /// </summary>
    [NotColumn, System.ComponentModel.DataAnnotations.Schema.NotMapped, Newtonsoft.Json.JsonIgnore, System.Text.Json.Serialization.JsonIgnore]
    public OrderStatus OrderStatus { get => (OrderStatus)OrderStatusId; set => OrderStatusId = (int)value; }

    [NotColumn, System.ComponentModel.DataAnnotations.Schema.NotMapped, Newtonsoft.Json.JsonIgnore, System.Text.Json.Serialization.JsonIgnore]
    public ShippingStatus ShippingStatus { get => (ShippingStatus)ShippingStatusId; set => ShippingStatusId = (int)value; }

    [Association(ThisKey = nameof(CustomerId), OtherKey = nameof(Customer.Id), CanBeNull = true)]
    public Customer Customer { get; set; }

    /// <summary>
    /// Links this order's Id to each item DTO's OrderId; the empty default means an order whose
    /// items were never loaded still has a list.
    /// </summary>
    [Association(ThisKey = nameof(Id), OtherKey = nameof(IMgOrderItemDto<TProductDto>.OrderId), CanBeNull = true)]
    public List<TOrderItemDto> OrderItemDtos { get; set; } = [];

    /// <summary>
    /// Neither copy method fills the notes, so they stay empty until set elsewhere.
    /// </summary>
    public List<OrderNote> OrderNotes { get; set; } = [];

    protected MgOrderDto() : base() { }
    protected MgOrderDto(int orderId) : base(orderId) { }
    protected MgOrderDto(Order order) : base(order) { }

    /// <summary>
    /// Replaces the list reference rather than merging, and does not check the items' OrderId
    /// against this order's Id.
    /// </summary>
    public void InitializeOrderItemDtos(List<TOrderItemDto> orderItemDtos) => OrderItemDtos = orderItemDtos;

    public void CopyEntityValuesToDto(Order entity, List<TOrderItemDto> orderItemDtos)
    {
        CopyEntityValuesToDto(entity);
        InitializeOrderItemDtos(orderItemDtos);
    }

    public override void CopyEntityValuesToDto(Order entity)
    {
        base.CopyEntityValuesToDto(entity);
        OrderGuid = entity.OrderGuid;
        StoreId = entity.StoreId;
        CustomerId = entity.CustomerId;
        OrderStatusId = entity.OrderStatusId;
        ShippingStatusId = entity.ShippingStatusId;
        OrderDiscount = entity.OrderDiscount;
        OrderTotal = entity.OrderTotal;
        CreatedOnUtc = entity.CreatedOnUtc;
        PaidDateUtc = entity.PaidDateUtc;
        ShippingMethod = entity.ShippingMethod;
        CustomOrderNumber = entity.CustomOrderNumber;
        CustomValuesXml = entity.CustomValuesXml;
        Deleted = entity.Deleted;
    }
}
