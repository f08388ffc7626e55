/*
 * Pairs an int-keyed stock quantity history record with the product DTO it belongs to.
 */
using TaldeLix.Interfaces.Entities;
using Mango.Nop.Core.Interfaces;
using Nop.Core.Domain.Catalog;

namespace Mango.Nop.Core.Dtos;

public interface IMgTStockQuantityHistoryDto<TProductDto> : IEntityInt, IMgStockQuantityHistory where TProductDto : IMgProductDto
{
    TProductDto ProductDto { get; set; }
}
