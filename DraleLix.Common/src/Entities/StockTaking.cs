/*
 * A stock-taking record mapped to its table, with a close check over its items.
 */
using System.ComponentModel.DataAnnotations.Schema;
using LinqToDB.Mapping;
using Mango.Nop.Core.Entities;
using DraleLix.Common.Interfaces;

namespace DraleLix.Common.Entities;

[System.ComponentModel.DataAnnotations.Schema.Table("fbStockTaking")]
[LinqToDB.Mapping.Table("fbStockTaking")]
public partial class StockTaking: MgStockTaking<StockTakingItem>, IStockTaking
{
    public override bool IsReadyForClose()
    {
        // Null, invalid and not-required items are skipped. If every item is skipped, All over
        // nothing returns true.
        return StockTakingItems is { Count: > 0 } && StockTakingItems.Where(stockTakingItem => stockTakingItem != null && stockTakingItem.IsRequiredForMeasuring && !stockTakingItem.IsInvalid).All(x => x.IsMeasured);
    }
}
