// Stands in for the back-office server the app talks to (not in the repo): its data, held in
// memory and loaded at start from seed.json beside the program.

using System.Globalization;
using System.Reflection;
using DraleLix.Common.Dtos;
using DraleLix.Common.Entities;
using DraleLix.Common.Helpers;
using Mango.Nop.Core.Dtos;
using Mango.Nop.Core.Utils;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using TaldeLix.Core.Extensions;
using TaldeLix.Core.Interfaces;
using TaldeLix.Interfaces.TimeStampInfo;

namespace DraleLixServer;

/// <summary>A measuring user with the password it logs in with and its roles.</summary>
public class SeedUser
{
    public CustomerDto Customer { get; set; } = null!;
    public string Password { get; set; } = "";
    public List<CustomerRole> Roles { get; set; } = [];
}

/// <summary>
/// The seed file: shippings, orders and stock takings hold their children nested. Every date is
/// written as if Today were today; the load shifts them all by the difference.
/// </summary>
public class DraleLixSeed
{
    public DateTime Today { get; set; }
    public List<SeedUser> Users { get; set; } = [];
    public List<Customer> Customers { get; set; } = [];
    public List<Partner> Partners { get; set; } = [];
    public List<Pallet> Pallets { get; set; } = [];
    public List<ProductDto> Products { get; set; } = [];
    public List<Shipping> Shippings { get; set; } = [];
    public List<OrderDto> Orders { get; set; } = [];
    public List<StockTaking> StockTakings { get; set; } = [];
    public List<StockQuantityHistoryDto> StockQuantityHistories { get; set; } = [];
}

/// <summary>
/// One flat list per kind, linked by their foreign keys; Relink sets every navigation from them
/// after each change, so the objects handed out form the graph the app walks. Gate serializes the
/// requests (the hub holds it while a handler runs and its answer is written).
/// </summary>
public class DraleLixStore
{
    public readonly SemaphoreSlim Gate = new(1, 1);

    public List<SeedUser> Users = [];
    public List<Customer> Customers = [];
    public List<Partner> Partners = [];
    public List<Pallet> Pallets = [];
    public List<ProductDto> Products = [];
    public List<GenericAttributeDto> GenericAttributes = [];
    public List<Shipping> Shippings = [];
    public List<ShippingDocument> ShippingDocuments = [];
    public List<ShippingItem> ShippingItems = [];
    public List<ShippingItemPallet> ShippingItemPallets = [];
    public List<OrderDto> Orders = [];
    public List<OrderItemDto> OrderItems = [];
    public List<OrderItemPallet> OrderItemPallets = [];
    public List<StockTaking> StockTakings = [];
    public List<StockTakingItem> StockTakingItems = [];
    public List<StockTakingItemPallet> StockTakingItemPallets = [];
    public List<StockQuantityHistoryDto> StockQuantityHistories = [];

    public static DraleLixStore Load(string seedPath)
    {
        var seed = File.ReadAllText(seedPath).JsonTo<DraleLixSeed>();
        var store = new DraleLixStore { Users = seed.Users, Customers = seed.Customers, Partners = seed.Partners, Pallets = seed.Pallets };

        foreach (var product in seed.Products)
        {
            store.Save(store.Products, product, false);
            store.AddAttributes(product.GenericAttributes, nameof(Nop.Core.Domain.Catalog.Product), product.Id);
        }
        foreach (var shipping in seed.Shippings)
        {
            store.Save(store.Shippings, shipping, false);
            foreach (var document in shipping.ShippingDocuments ?? [])
            {
                document.ShippingId = shipping.Id;
                store.Save(store.ShippingDocuments, document, false);
                foreach (var item in document.ShippingItems ?? [])
                {
                    item.ShippingDocumentId = document.Id;
                    store.Save(store.ShippingItems, item, false);
                    foreach (var pallet in item.ShippingItemPallets ?? []) { pallet.ShippingItemId = item.Id; store.Save(store.ShippingItemPallets, pallet, false); }
                }
            }
        }
        foreach (var order in seed.Orders)
        {
            store.Save(store.Orders, order, false);
            store.AddAttributes(order.GenericAttributes, nameof(Order), order.Id);
            foreach (var item in order.OrderItemDtos)
            {
                item.OrderId = order.Id;
                store.Save(store.OrderItems, item, false);
                store.AddAttributes(item.GenericAttributes, nameof(OrderItem), item.Id);
                foreach (var pallet in item.OrderItemPallets ?? []) { pallet.OrderItemId = item.Id; store.Save(store.OrderItemPallets, pallet, false); }
            }
        }
        foreach (var stockTaking in seed.StockTakings)
        {
            store.Save(store.StockTakings, stockTaking, false);
            foreach (var item in stockTaking.StockTakingItems ?? [])
            {
                item.StockTakingId = stockTaking.Id;
                store.Save(store.StockTakingItems, item, false);
                foreach (var pallet in item.StockTakingItemPallets ?? []) { pallet.StockTakingItemId = item.Id; store.Save(store.StockTakingItemPallets, pallet, false); }
            }
        }
        foreach (var history in seed.StockQuantityHistories)
        {
            store.Save(store.StockQuantityHistories, history, false);
            if (history.StockQuantityHistoryExt != null) history.StockQuantityHistoryId = history.Id;
        }

        store.ShiftDates(DateTime.Today - seed.Today.Date);
        store.Relink();
        foreach (var item in store.ShippingItems.Where(x => x.ShippingItemPallets.Count > 0)) store.RecomputeShippingItem(item);
        foreach (var item in store.StockTakingItems.Where(x => x.StockTakingItemPallets.Count > 0)) RecomputeStockTakingItem(item);
        return store;
    }

    private void AddAttributes(List<GenericAttributeDto>? attributes, string keyGroup, int entityId)
    {
        foreach (var attribute in attributes ?? [])
        {
            attribute.KeyGroup = keyGroup;
            attribute.EntityId = entityId;
            Save(GenericAttributes, attribute, false);
        }
    }

    private IEnumerable<object> All => Partners.Concat<object>(Pallets).Concat(Products).Concat(Shippings).Concat(ShippingDocuments).Concat(ShippingItems)
        .Concat(ShippingItemPallets).Concat(Orders).Concat(OrderItems).Concat(OrderItemPallets).Concat(StockTakings).Concat(StockTakingItems)
        .Concat(StockTakingItemPallets).Concat(StockQuantityHistories);

    /// <summary>Moves every date that is set (and the DateOfReceipt attributes) by offset.</summary>
    private void ShiftDates(TimeSpan offset)
    {
        foreach (var item in All)
            foreach (var property in item.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                if ((property.PropertyType == typeof(DateTime) || property.PropertyType == typeof(DateTime?)) && property.SetMethod?.IsPublic == true
                    && property.GetValue(item) is DateTime date && date != default)
                    property.SetValue(item, date + offset);

        foreach (var attribute in GenericAttributes.Where(x => x.Key == nameof(OrderDto.DateOfReceipt)))
            attribute.Value = (attribute.Value.To<DateTime>() + offset).ToString("s", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Adds the item (Id &lt;= 0 or unknown: a new one, Id &lt;= 0 gets the next free Id) or puts it
    /// in the place of the stored one with its Id, keeping the stored creation time.
    /// </summary>
    public T Save<T>(List<T> list, T item, bool relink = true) where T : IId<int>
    {
        var index = item.Id > 0 ? list.FindIndex(x => x.Id == item.Id) : -1;
        if (relink)
        {
            if (item is ITimeStampCreated created) created.Created = index >= 0 && list[index] is ITimeStampCreated stored ? stored.Created : DateTime.UtcNow;
            if (item is ITimeStampModified modified) modified.Modified = DateTime.UtcNow;
        }

        if (index >= 0) list[index] = item;
        else
        {
            if (item.Id <= 0) item.Id = list.Count == 0 ? 1 : list.Max(x => x.Id) + 1;
            list.Add(item);
        }

        if (relink) Relink();
        return item;
    }

    public void Relink()
    {
        List<GenericAttributeDto> Attributes(string keyGroup, int entityId) => GenericAttributes.Where(x => x.KeyGroup == keyGroup && x.EntityId == entityId).ToList();
        ProductDto? Product(int? id) => Products.Find(x => x.Id == id);

        foreach (var product in Products) product.GenericAttributes = Attributes(nameof(Nop.Core.Domain.Catalog.Product), product.Id);
        foreach (var shipping in Shippings) shipping.ShippingDocuments = ShippingDocuments.Where(x => x.ShippingId == shipping.Id).ToList();
        foreach (var document in ShippingDocuments)
        {
            document.Shipping = Shippings.Find(x => x.Id == document.ShippingId);
            document.Partner = Partners.Find(x => x.Id == document.PartnerId);
            document.ShippingItems = ShippingItems.Where(x => x.ShippingDocumentId == document.Id).ToList();
        }
        foreach (var item in ShippingItems)
        {
            item.ShippingDocument = ShippingDocuments.Find(x => x.Id == item.ShippingDocumentId);
            item.Pallet = Pallets.Find(x => x.Id == item.PalletId);
            item.ProductDto = Product(item.ProductId);
            item.ShippingItemPallets = ShippingItemPallets.Where(x => x.ShippingItemId == item.Id).ToList();
        }
        foreach (var pallet in ShippingItemPallets) pallet.ShippingItem = ShippingItems.Find(x => x.Id == pallet.ShippingItemId);

        foreach (var order in Orders)
        {
            order.GenericAttributes = Attributes(nameof(Order), order.Id);
            order.OrderItemDtos = OrderItems.Where(x => x.OrderId == order.Id).ToList();
            order.Customer = Customers.Find(x => x.Id == order.CustomerId);
        }
        foreach (var item in OrderItems)
        {
            item.GenericAttributes = Attributes(nameof(OrderItem), item.Id);
            item.OrderDto = Orders.Find(x => x.Id == item.OrderId)!;
            item.ProductDto = Product(item.ProductId);
            item.OrderItemPallets = OrderItemPallets.Where(x => x.OrderItemId == item.Id).ToList();
        }
        foreach (var pallet in OrderItemPallets) pallet.OrderItemDto = OrderItems.Find(x => x.Id == pallet.OrderItemId);

        foreach (var stockTaking in StockTakings) stockTaking.StockTakingItems = StockTakingItems.Where(x => x.StockTakingId == stockTaking.Id).ToList();
        foreach (var item in StockTakingItems)
        {
            item.StockTaking = StockTakings.Find(x => x.Id == item.StockTakingId);
            item.Product = Product(item.ProductId);
            item.StockTakingItemPallets = StockTakingItemPallets.Where(x => x.StockTakingItemId == item.Id).ToList();
        }
        foreach (var pallet in StockTakingItemPallets) pallet.StockTakingItem = StockTakingItems.Find(x => x.Id == pallet.StockTakingItemId);
        foreach (var history in StockQuantityHistories) history.ProductDto = Product(history.ProductId);
    }

    /// <summary>Orders still to be dispatched: not complete, not cancelled, not deleted.</summary>
    public static bool IsPending(OrderDto? order) => order is { Deleted: false, OrderStatus: OrderStatus.Pending or OrderStatus.Processing };

    /// <summary>
    /// Sums the item's pallets; the item is measured when it has its MeasuringCount pallets, each
    /// measured and valid. Its document and shipping count as measured when all below them are.
    /// </summary>
    public void RecomputeShippingItem(ShippingItem item)
    {
        item.SetShippingItemTotalMeasuringValues();
        item.IsMeasured = AllMeasured(item.ShippingItemPallets, item.MeasuringCount, item.IsMeasurable);
        RollUpShippingDocument(item.ShippingDocument);
    }

    public static void RollUpShippingDocument(ShippingDocument? document)
    {
        if (document == null) return;
        document.IsAllMeasured = document.ShippingItems.Count > 0 && document.ShippingItems.All(x => x.IsMeasured);
        if (document.Shipping is not { } shipping) return;
        shipping.IsAllMeasured = shipping.ShippingDocuments.Count > 0 && shipping.ShippingDocuments.All(x => x.IsAllMeasured);
        shipping.MeasuredDate = shipping.IsAllMeasured ? shipping.MeasuredDate ?? DateTime.Now : null;
    }

    public static void RecomputeStockTakingItem(StockTakingItem item)
    {
        item.MeasuredStockQuantity = item.StockTakingItemPallets.Sum(x => x.TrayQuantity);
        item.MeasuredNetWeight = Math.Round(item.StockTakingItemPallets.Sum(x => x.NetWeight), 1);
        item.IsMeasured = AllMeasured(item.StockTakingItemPallets, 1, item.IsMeasurable);
    }

    /// <summary>At least count pallets, each measured and valid.</summary>
    private static bool AllMeasured<T>(List<T> pallets, int count, bool isMeasurable) where T : MeasuringItemPalletBase
        => pallets.Count >= count && pallets.All(x => x.IsMeasuredAndValid(isMeasurable));

    /// <summary>The quantity the pending orders hold of the item's product.</summary>
    public void RefreshInProcessOrdersQuantity(StockTakingItem item)
        => item.InProcessOrdersQuantity = OrderItems.Where(x => x.ProductId == item.ProductId && IsPending(x.OrderDto)).Sum(x => x.Quantity);

    /// <summary>Sets (adds or changes) a generic attribute of an entity.</summary>
    public void SetAttribute(string keyGroup, int entityId, string key, object value)
    {
        var attribute = GenericAttributes.Find(x => x.KeyGroup == keyGroup && x.EntityId == entityId && x.Key == key)
                        ?? new GenericAttributeDto { KeyGroup = keyGroup, EntityId = entityId, Key = key };
        attribute.Value = Convert.ToString(value, CultureInfo.InvariantCulture)!;
        SaveAttribute(attribute);
    }

    public GenericAttributeDto SaveAttribute(GenericAttributeDto attribute)
    {
        attribute.CreatedOrUpdatedDateUTC = DateTime.UtcNow;
        return Save(GenericAttributes, attribute);
    }

    private static readonly MethodInfo MemberwiseCloneMethod = typeof(object).GetMethod(nameof(MemberwiseClone), BindingFlags.Instance | BindingFlags.NonPublic)!;

    public static T Shallow<T>(T source) where T : class => (T)MemberwiseCloneMethod.Invoke(source, null)!;

    /// <summary>
    /// Upserts a pallet (a weighed one counts as measured when its values are valid for its item);
    /// answers a copy of it without its parent, as the pallet saves answer.
    /// </summary>
    public T SavePallet<T>(List<T> pallets, T pallet, bool isMeasurable, bool weighed = true) where T : MeasuringItemPalletBase
    {
        if (weighed) pallet.SetupCustomItemPalletMeauringValues(isMeasurable);
        Save(pallets, pallet);
        var copy = Shallow(pallet);
        copy.SetParentPropToNull();
        return copy;
    }
}
