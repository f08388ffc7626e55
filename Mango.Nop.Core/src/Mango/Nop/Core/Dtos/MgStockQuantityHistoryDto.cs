/*
 * Holds the columns of a stock quantity history entry plus a product DTO loaded through a LinqToDB
 * association. Subclasses decide how values move to and from a StockQuantityHistory.
 */
using System.ComponentModel.DataAnnotations;
using LinqToDB.Mapping;
using Mango.Nop.Core.Dtos;
using Mango.Nop.Core.Entities;
using Mango.Nop.Core.Interfaces;
using Nop.Core;
using Nop.Core.Domain.Catalog;

namespace Mango.Nop.Core.Dtos;

public abstract class MgStockQuantityHistoryDto<TProductDto> : MgEntityBase, IModelDtoBase<StockQuantityHistory>, IMgTStockQuantityHistoryDto<TProductDto>, IMgStockQuantityHistory where TProductDto : IMgProductDto
{
    public int ProductId { get; set; }

    public int QuantityAdjustment { get; set; }

    public int StockQuantity { get; set; }

    public string Message { get; set; }

    public int? CombinationId { get; set; }

    public int? WarehouseId { get; set; }

    public DateTime CreatedOnUtc { get; set; }
    
    /// <summary>
    /// LinqToDB matches ProductId to the product's Id. CanBeNull = false makes this an inner join,
    /// so a query that loads the association drops entries whose product row is missing.
    /// </summary>
    [LinqToDB.Mapping.Association(ThisKey = nameof(ProductId), OtherKey = nameof(IBaseEntity.Id), CanBeNull = false)]
    public TProductDto ProductDto { get; set; }

    public abstract StockQuantityHistory CreateMainEntity();

    public abstract void CopyDtoValuesToEntity(StockQuantityHistory entity);

    public abstract void CopyEntityValuesToDto(StockQuantityHistory entity);
}
