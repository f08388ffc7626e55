/*
 * Describes a product DTO with type, grouping parent, name, descriptions, warehouse, price, stock,
 * cost, weight and dimensions. It also has the nopCommerce localization, URL slug, access-control,
 * store-mapping and soft-delete capabilities.
 */
using TaldeLix.Interfaces.Entities;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Security;

namespace Mango.Nop.Core.Interfaces;

public interface IMgProductDto : IEntityInt, ILocalizedEntity, ISlugSupported, IAclSupported, IStoreMappingSupported, ISoftDeletedEntity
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
}
