/*
 * Entity holding a required stock history id, optional net-weight values and an inconsistency
 * flag.
 */
using TaldeLix.Interfaces.Entities;

namespace Mango.Nop.Core.Entities;

public partial interface IStockQuantityHistoryExt : IEntityInt
{
    int StockQuantityHistoryId { get; set; }

    double? NetWeightAdjustment { get; set; }

    double? NetWeight { get; set; }

    bool IsInconsistent { get; set; }
}
