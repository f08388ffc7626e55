/*
 * Does for a single order line what the order DTO does for an order: the override copies the
 * OrderItem's columns after the base copy, and the two-argument overload then attaches a product
 * DTO that the caller loaded. ProductDto is a LinqToDB association from ProductId to the product
 * DTO's Id.
 */
using LinqToDB.Mapping;
using Mango.Nop.Core.Interfaces;
using Nop.Core.Domain.Orders;

namespace Mango.Nop.Core.Dtos;

/// <summary>
/// Transfer copy of an order line, carrying its product as a DTO.
/// </summary>
public abstract class MgOrderItemDto<TProductDto> : ModelDtoBase<OrderItem>, IMgOrderItemDto<TProductDto> where TProductDto : IMgProductDto
{
    public Guid OrderItemGuid { get; set; }
    public int OrderId { get; set; }
    public int ProductId { get; set; }
    public int Quantity { get; set; }
    public string AttributesXml { get; set; }
    public decimal? ItemWeight { get; set; }
    public decimal UnitPriceInclTax { get; set; }
    public decimal PriceInclTax { get; set; }

    /// <summary>
    /// Not a column; it reads through ProductDto, so it is null until a product DTO has been
    /// attached.
    /// </summary>
    [NotColumn]
    public string ProductName => ProductDto?.Name;

    [Association(ThisKey = nameof(ProductId), OtherKey = nameof(IMgProductDto.Id), CanBeNull = true)]
    public TProductDto ProductDto { get; set; }

    protected MgOrderItemDto() : base() { }
    protected MgOrderItemDto(int orderItemId) : base(orderItemId) { }
    protected MgOrderItemDto(OrderItem orderItem) : base(orderItem) { }

    /// <summary>
    /// Replaces any product DTO already set, without comparing its Id with ProductId.
    /// </summary>
    public void InitializeProductDto(TProductDto productDto) => ProductDto = productDto;

    public void CopyEntityValuesToDto(OrderItem entity, TProductDto productDto)
    {
        CopyEntityValuesToDto(entity);
        InitializeProductDto(productDto);
    }

    public override void CopyEntityValuesToDto(OrderItem entity)
    {
        base.CopyEntityValuesToDto(entity);
        OrderItemGuid = entity.OrderItemGuid;
        OrderId = entity.OrderId;
        ProductId = entity.ProductId;
        Quantity = entity.Quantity;
        AttributesXml = entity.AttributesXml;
        ItemWeight = entity.ItemWeight;
        UnitPriceInclTax = entity.UnitPriceInclTax;
        PriceInclTax = entity.PriceInclTax;
    }
}
