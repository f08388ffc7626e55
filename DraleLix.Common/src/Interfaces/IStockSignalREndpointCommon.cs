/*
 * Declares the asynchronous calls shared by the stock SignalR endpoints for stock takings, their
 * items and item pallets. They cover listing, lookup by id, by product or by parent taking,
 * adding, updating, refreshing a single item and closing a taking.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DraleLix.Common.Entities;

namespace DraleLix.Common.Interfaces;

public partial interface IStockSignalREndpointCommon
{
    // StockTaking
    Task<List<StockTaking>> GetStockTakings(bool loadRelations);
    /// <summary>
    /// Each update call takes the whole entity and returns one back.
    /// </summary>
    Task<List<StockTaking>> GetStockTakingsByProductId(int productId);
    Task<StockTaking> AddStockTaking(StockTaking stockTaking);
    Task<StockTakingItem> RefreshStockTakingItem(int stockTakingItemId);
    Task<StockTaking> UpdateStockTaking(StockTaking stockTaking);

    // StockTakingItem
    Task<List<StockTakingItem>> GetStockTakingItems();
    /// <summary>
    /// Despite the plural name, returns a single item for the given id.
    /// </summary>
    Task<StockTakingItem> GetStockTakingItemsById(int stockTakingItemId);
    Task<List<StockTakingItem>> GetStockTakingItemsByProductId(int productId);
    Task<List<StockTakingItem>> GetStockTakingItemsByStockTakingId(int stockTakingId);
    Task<StockTakingItem> AddStockTakingItem(StockTakingItem stockTakingItem);
    Task<StockTakingItem> UpdateStockTakingItem(StockTakingItem stockTakingItem);

    // StockTakingItemPallet
    Task<List<StockTakingItemPallet>> GetStockTakingItemPallets();
    Task<List<StockTakingItemPallet>> GetStockTakingItemPalletsByProductId(int productId);

    /// <summary>
    /// Takes only the stock taking's id and returns the resulting StockTaking.
    /// </summary>
    Task<StockTaking> CloseStockTaking(int stockTakingId);

    // StockTakingItemPallet
    Task<StockTakingItemPallet> AddStockTakingItemPallet(StockTakingItemPallet stockTakingItemPallet);
    Task<StockTakingItemPallet> UpdateStockTakingItemPallet(StockTakingItemPallet stockTakingItemPallet);
}
