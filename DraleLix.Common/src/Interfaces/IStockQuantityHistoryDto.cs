/*
 * Adds net-weight fields and an inconsistency flag to the product-typed stock history DTO. These
 * mirror the members of the StockQuantityHistoryExt it may also carry.
 */
using TaldeLix.Interfaces.Entities;
using DraleLix.Common.Dtos;
using Mango.Nop.Core.Dtos;
using Mango.Nop.Core.Entities;
using Nop.Core.Domain.Catalog;

namespace DraleLix.Common.Interfaces;

public partial interface IStockQuantityHistoryDto : IMgTStockQuantityHistoryDto<ProductDto>, IEntityInt
{
    /// <summary>
    /// Nullable here, while the entity form of the extension requires its history id.
    /// </summary>
    int? StockQuantityHistoryId { get; set; }
    double? NetWeightAdjustment { get; set; }
    double? NetWeight { get; set; }
    bool IsInconsistent { get; set; }
    StockQuantityHistoryExt? StockQuantityHistoryExt { get; set; }
}
