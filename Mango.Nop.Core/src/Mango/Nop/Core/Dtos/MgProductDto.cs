/*
 * Holds a shop product's columns for transfer. Because the class is abstract, each app derives its
 * own, and that class can serve as TProductDto through IMgProductDto. Unlike the order and order
 * item DTOs, it declares no override of the entity copy.
 */
using Mango.Nop.Core.Interfaces;
using Nop.Core.Domain.Catalog;

namespace Mango.Nop.Core.Dtos;

/// <summary>
/// Transfer copy of a shop product.
/// </summary>
public abstract class MgProductDto : ModelDtoBase<Product>, IMgProductDto
{
    public int ProductTypeId { get; set; }
    public int ParentGroupedProductId { get; set; }
    public string Name { get; set; }
    public string ShortDescription { get; set; }
    public string FullDescription { get; set; }
    public int WarehouseId { get; set; }
    public decimal Price { get; set; }
    public int StockQuantity { get; set; }
    public decimal ProductCost { get; set; }
    public decimal Weight { get; set; }
    public decimal Length { get; set; }
    public decimal Width { get; set; }
    public decimal Height { get; set; }
    public bool SubjectToAcl { get; set; }
    public bool LimitedToStores { get; set; }
    public bool Deleted { get; set; }

    protected MgProductDto() : base() { }
    protected MgProductDto(int productId) : base(productId) { }
    protected MgProductDto(Product product) : base(product) { }
}
