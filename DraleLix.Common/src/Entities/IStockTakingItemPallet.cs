/*
 * Pallet measuring record tied to one stock-taking item through its Id and its navigation
 * property.
 */
using DraleLix.Common.Interfaces;

namespace DraleLix.Common.Entities;

public interface IStockTakingItemPallet : IMeasuringItemPalletBase
{
    int StockTakingItemId { get; set; }
    StockTakingItem StockTakingItem { get; set; }
}
