// Stands in for the back-office server the app talks to (not in the repo): stock taking.

using DraleLix.Common.Entities;
using DraleLix.Common.SignalRs;
using TaldeLix.Services.SignalRs;

namespace DraleLixServer;

public class StockTakingHandlers(DraleLixStore store)
{
    /// <summary>Newest first; without relations the stock takings come without their items.</summary>
    [SignalR(SignalRTags.GetStockTakings)]
    public List<StockTaking> GetStockTakings(bool loadRelations) => store.StockTakings.OrderByDescending(x => x.Id)
        .Select(x => { if (loadRelations) return x; var copy = DraleLixStore.Shallow(x); copy.StockTakingItems = null!; return copy; }).ToList();

    /// <summary>A new stock taking gets one item per product: its stock, net weight and the quantity in pending orders.</summary>
    [SignalR(SignalRTags.AddStockTaking)]
    public StockTaking AddStockTaking(StockTaking stockTaking)
    {
        stockTaking.Id = 0;
        stockTaking.IsClosed = false;
        store.Save(store.StockTakings, stockTaking);

        foreach (var product in store.Products.Where(x => !x.Deleted))
        {
            var item = new StockTakingItem
            {
                StockTakingId = stockTaking.Id, ProductId = product.Id, IsMeasurable = product.IsMeasurable,
                OriginalStockQuantity = product.StockQuantity, OriginalNetWeight = product.NetWeight,
            };
            store.RefreshInProcessOrdersQuantity(item);
            store.Save(store.StockTakingItems, item);
        }
        return stockTaking;
    }

    [SignalR(SignalRTags.RefreshStockTakingItem)]
    public StockTakingItem? RefreshStockTakingItem(int stockTakingItemId)
    {
        var item = store.StockTakingItems.Find(x => x.Id == stockTakingItemId);
        if (item == null) return null;

        store.RefreshInProcessOrdersQuantity(item);
        item.Modified = DateTime.UtcNow;
        return item;
    }

    [SignalR(SignalRTags.UpdateStockTaking)] public StockTaking UpdateStockTaking(StockTaking stockTaking) => store.Save(store.StockTakings, stockTaking);

    /// <summary>Closes a stock taking once it is ready (every required valid item measured).</summary>
    [SignalR(SignalRTags.CloseStockTaking)]
    public StockTaking? CloseStockTaking(int stockTakingId)
    {
        var stockTaking = store.StockTakings.Find(x => x.Id == stockTakingId);
        if (stockTaking == null || !stockTaking.IsReadyForClose()) return null;

        stockTaking.IsClosed = true;
        stockTaking.Modified = DateTime.UtcNow;
        return stockTaking;
    }

    [SignalR(SignalRTags.GetStockTakingItems)] public List<StockTakingItem> GetStockTakingItems() => store.StockTakingItems;
    [SignalR(SignalRTags.GetStockTakingItemsById)] public StockTakingItem? GetStockTakingItemsById(int stockTakingItemId) => store.StockTakingItems.Find(x => x.Id == stockTakingItemId);
    [SignalR(SignalRTags.GetStockTakingItemsByProductId)] public List<StockTakingItem> GetStockTakingItemsByProductId(int productId) => store.StockTakingItems.Where(x => x.ProductId == productId).ToList();
    [SignalR(SignalRTags.GetStockTakingItemsByStockTakingId)] public List<StockTakingItem> GetStockTakingItemsByStockTakingId(int stockTakingId) => store.StockTakingItems.Where(x => x.StockTakingId == stockTakingId).ToList();

    /// <summary>Upserts a counted pallet, then recomputes the item's measured quantity and weight from all its pallets.</summary>
    [SignalR(SignalRTags.AddOrUpdateMeasuredStockTakingItemPallet)]
    public StockTakingItemPallet? AddOrUpdateMeasuredStockTakingItemPallet(StockTakingItemPallet pallet)
    {
        var item = store.StockTakingItems.Find(x => x.Id == pallet.StockTakingItemId);
        if (item == null) return null;

        var saved = store.SavePallet(store.StockTakingItemPallets, pallet, item.IsMeasurable);
        DraleLixStore.RecomputeStockTakingItem(item);
        item.Modified = DateTime.UtcNow;
        return saved;
    }
}
