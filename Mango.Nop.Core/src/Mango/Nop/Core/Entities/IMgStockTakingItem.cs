/*
 * Describes one product line of a stock count, linked to its session by StockTakingId, with the
 * quantity before counting and the measured quantity.
 */
using TaldeLix.Interfaces.Entities;
using TaldeLix.Interfaces.TimeStampInfo;

namespace Mango.Nop.Core.Entities;

public interface IMgStockTakingItem : IEntityInt, ITimeStampInfo
{
    int StockTakingId { get; set; }
    
    int ProductId { get; set; }
    
    bool IsMeasured { get; set; }
    
    int OriginalStockQuantity { get; set; }
    
    int MeasuredStockQuantity { get; set; }
}
