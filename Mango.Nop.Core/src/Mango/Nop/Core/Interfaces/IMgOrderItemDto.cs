/*
 * Describes an order line DTO with its order and product ids, quantity, attributes XML and weight,
 * plus its product DTO.
 */
using TaldeLix.Interfaces.Entities;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Tax;

namespace Mango.Nop.Core.Interfaces;

public interface IMgOrderItemDto<TProductDto> : IEntityInt where TProductDto : IMgProductDto
{
    public Guid OrderItemGuid { get; set; }
    public int OrderId { get; set; }
    public int ProductId { get; set; }
    public int Quantity { get; set; }
    public string AttributesXml { get; set; }
    public decimal? ItemWeight { get; set; }
    
    public string ProductName { get; }
    
    public TProductDto ProductDto { get; set; }
    
    /// <summary>
    /// The product DTO is handed in rather than looked up by ProductId, so the caller supplies one
    /// that matches.
    /// </summary>
    public void InitializeProductDto(TProductDto productDto);
    public void CopyEntityValuesToDto(OrderItem entity, TProductDto productDto);
}
