// Stand-in for the e-commerce platform's entity types (Nop.Core): only the types and members this
// project uses, written from their callers.

namespace Nop.Core.Domain.Catalog;

public class Product : BaseEntity
{
}

public class StockQuantityHistory : BaseEntity
{
    public int ProductId { get; set; }
    public int QuantityAdjustment { get; set; }
    public int StockQuantity { get; set; }
    public string Message { get; set; }
    public int? CombinationId { get; set; }
    public int? WarehouseId { get; set; }
    public DateTime CreatedOnUtc { get; set; }
}
