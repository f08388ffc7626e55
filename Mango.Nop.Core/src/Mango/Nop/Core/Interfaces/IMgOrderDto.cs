/*
 * Describes an order DTO that carries the order's columns, its customer, its notes and its item
 * DTOs, each item holding a product DTO.
 */
using TaldeLix.Interfaces.Entities;
using Mango.Nop.Core.Entities;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;

namespace Mango.Nop.Core.Interfaces;

public interface IMgOrderDto<TOrderItemDto, TProductDto> : IEntityInt, ISoftDeletedEntity where TOrderItemDto : IMgOrderItemDto<TProductDto>
    where TProductDto : IMgProductDto
{
    public Guid OrderGuid { get; set; }
    public int StoreId { get; set; }
    public int CustomerId { get; set; }
    public int OrderStatusId { get; set; }
    /// <summary>
    /// Each status enum sits beside its id column, and the interface does not link the two, so the
    /// implementer has to keep each pair in step.
    /// </summary>
    public OrderStatus OrderStatus { get; set; }
    public int ShippingStatusId { get; set; }
    public ShippingStatus ShippingStatus { get; set; }
    public decimal OrderDiscount { get; set; }
    public decimal OrderTotal { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    public DateTime? PaidDateUtc { get; set; }
    public string? ShippingMethod { get; set; }
    public string? CustomOrderNumber { get; set; }
    public string? CustomValuesXml { get; set; }
    
    public Customer Customer { get; }
    public List<TOrderItemDto> OrderItemDtos { get; }
    public List<OrderNote> OrderNotes { get; }

    /// <summary>
    /// Item DTOs are passed in rather than loaded here. Callers build them, with their product
    /// DTOs, first and then hand them over, either alone or together with the Order entity to copy.
    /// </summary>
    public void InitializeOrderItemDtos(List<TOrderItemDto> orderItemDtos);
    public void CopyEntityValuesToDto(Order entity, List<TOrderItemDto> orderItemDtos);
}
