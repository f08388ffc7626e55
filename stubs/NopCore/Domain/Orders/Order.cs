// Stand-in for the e-commerce platform's entity types (Nop.Core): only the types and members this
// project uses, written from their callers.

namespace Nop.Core.Domain.Orders;

public class Order : BaseEntity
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
    public string ShippingMethod { get; set; }
    public string CustomOrderNumber { get; set; }
    public string CustomValuesXml { get; set; }
    public bool Deleted { get; set; }
}

public class OrderItem : BaseEntity
{
    public Guid OrderItemGuid { get; set; }
    public int OrderId { get; set; }
    public int ProductId { get; set; }
    public int Quantity { get; set; }
    public string AttributesXml { get; set; }
    public decimal? ItemWeight { get; set; }
    public decimal UnitPriceInclTax { get; set; }
    public decimal PriceInclTax { get; set; }
}

/// <summary>
/// Unlike nopCommerce, whose OrderNote derives from BaseEntity, this stub's OrderNote has no Id and
/// holds only Note.
/// </summary>
public class OrderNote
{
    public string Note { get; set; }
}
