// Stands in for the back-office server the app talks to (not in the repo): login, products, orders
// out (with the pushes the pages listen for), generic attributes and stock history.

using DraleLix.Common.Dtos;
using DraleLix.Common.Entities;
using DraleLix.Common.Models.SignalRs;
using DraleLix.Common.SignalRs;
using Mango.Nop.Core.Dtos;
using Mango.Nop.Core.Models;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using TaldeLix.Services.SignalRs;

namespace DraleLixServer;

public class OrderHandlers(DraleLixStore store, DraleLixPushService push)
{
    #region Measuring users

    [SignalR(SignalRTags.GetMeasuringUsers)]
    public List<CustomerDto> GetMeasuringUsers() => store.Users.Select(x => x.Customer).Where(x => !x.Deleted).ToList();

    [SignalR(SignalRTags.GetCustomerRolesByCustomerId)]
    public List<CustomerRole> GetCustomerRolesByCustomerId(int customerId) => store.Users.Find(x => x.Customer.Id == customerId)?.Roles ?? [];

    [SignalR(SignalRTags.AuthenticateUser)]
    public MgLoginModelResponse LoginMeasuringUser(MgLoginModelRequest loginModelRequest)
    {
        var user = store.Users.Find(x => !x.Customer.Deleted && string.Equals(x.Customer.Email, loginModelRequest.Email, StringComparison.OrdinalIgnoreCase));
        return user != null && user.Password == loginModelRequest.Password
            ? new MgLoginModelResponse(user.Customer, null!)
            : new MgLoginModelResponse { ErrorMessage = "Hibás e-mail cím vagy jelszó!" };
    }

    #endregion

    #region Products, stock history

    [SignalR(SignalRTags.GetProductDtos)] public List<ProductDto> GetProductDtos() => store.Products;
    [SignalR(SignalRTags.GetProductDtoById)] public ProductDto? GetProductDtoById(int productId) => store.Products.Find(x => x.Id == productId);
    [SignalR(SignalRTags.GetStockQuantityHistoryDtos)] public List<StockQuantityHistoryDto> GetStockQuantityHistoryDtos() => store.StockQuantityHistories;
    [SignalR(SignalRTags.GetStockQuantityHistoryDtosByProductId)] public List<StockQuantityHistoryDto> GetStockQuantityHistoryDtosByProductId(int productId) => store.StockQuantityHistories.Where(x => x.ProductId == productId).ToList();

    #endregion

    #region Generic attributes

    [SignalR(SignalRTags.GetGenericAttributeDtos)] public List<GenericAttributeDto> GetGenericAttributeDtos() => store.GenericAttributes;

    /// <summary>A null key group selects every group; attributes of store 0 belong to every store.</summary>
    [SignalR(SignalRTags.GetGenericAttributeDtosByEntityIdAndKeyGroup)]
    public List<GenericAttributeDto> GetGenericAttributeDtosByEntityIdAndKeyGroup(int entityId, string? keyGroup, int storeId = 0)
        => store.GenericAttributes.Where(x => x.EntityId == entityId && (keyGroup == null || x.KeyGroup == keyGroup) && (x.StoreId == 0 || x.StoreId == storeId)).ToList();

    [SignalR(SignalRTags.AddGenericAttributeDto)] public GenericAttributeDto AddGenericAttributeDto(GenericAttributeDto attribute) => SaveAttribute(attribute);
    [SignalR(SignalRTags.UpdateGenericAttributeDto)] public GenericAttributeDto UpdateGenericAttributeDto(GenericAttributeDto attribute) => SaveAttribute(attribute);

    /// <summary>A product's values read its attributes, so a changed product is pushed to the others.</summary>
    private GenericAttributeDto SaveAttribute(GenericAttributeDto attribute)
    {
        store.SaveAttribute(attribute);
        if (attribute.KeyGroup == nameof(Product) && store.Products.Find(x => x.Id == attribute.EntityId) is { } product)
            push.SendToOthers(SignalRTags.SendProductChanged, product);
        return attribute;
    }

    #endregion

    #region Orders

    [SignalR(SignalRTags.GetAllOrderDtos)] public List<OrderDto> GetAllOrderDtos() => store.Orders;
    [SignalR(SignalRTags.GetOrderDtoById)] public OrderDto? GetOrderDtoById(int orderId) => store.Orders.Find(x => x.Id == orderId);
    [SignalR(SignalRTags.GetAllOrderDtoByIds)] public List<OrderDto> GetAllOrderDtoByIds(int[] orderIds) => store.Orders.Where(x => orderIds.Contains(x.Id)).ToList();
    [SignalR(SignalRTags.GetPendingOrderDtos)] public List<OrderDto> GetPendingOrderDtos() => store.Orders.Where(DraleLixStore.IsPending).ToList();
    [SignalR(SignalRTags.GetAllOrderDtoByProductId)] public List<OrderDto> GetAllOrderDtoByProductId(int productId) => store.Orders.Where(x => x.OrderItemDtos.Any(i => i.ProductId == productId)).ToList();

    /// <summary>
    /// The orders to be received from lastDaysCount days ago on (later ones included), closed ones
    /// too: the page filters them by status (Audited) and shows a closed order as closed. Cancelled
    /// and deleted orders are left out.
    /// </summary>
    [SignalR(SignalRTags.GetPendingOrderDtosForMeasuring)]
    public List<OrderDto> GetPendingOrderDtosForMeasuring(int lastDaysCount)
        => store.Orders.Where(x => (DraleLixStore.IsPending(x) || x is { Deleted: false, IsComplete: true })
                                   && x.DateOfReceiptOrCreated.Date >= DateTime.Today.AddDays(-lastDaysCount)).ToList();

    /// <summary>
    /// The first user to start measuring an open order owns it; the order goes to the others (500, 5).
    /// An order that another user owns, a closed or an unknown one answers null.
    /// </summary>
    [SignalR(SignalRTags.StartMeasuring)]
    public OrderDto? StartMeasuring(int orderId, int userId)
    {
        var order = store.Orders.Find(x => x.Id == orderId);
        if (!DraleLixStore.IsPending(order)) return null;
        if (order!.MeasurementOwnerId == 0)
        {
            store.SetAttribute(nameof(Order), orderId, nameof(OrderDto.MeasurementOwnerId), userId);
            Changed($"Mérés elindítva: {order.CustomOrderNumber}", order);
        }
        return order.MeasurementOwnerId == userId ? order : null;
    }

    /// <summary>
    /// A revisor closes a measured order; the order goes to the others (500, 5). An order that
    /// isn't measured yet (or is closed already) answers null and nothing is pushed.
    /// </summary>
    [SignalR(SignalRTags.SetOrderStatusToComplete)]
    public OrderDto? SetOrderStatusToComplete(int orderId, int revisorId)
    {
        var order = store.Orders.Find(x => x.Id == orderId);
        if (order is not { IsMeasured: true } || !DraleLixStore.IsPending(order)) return null;

        order.OrderStatus = OrderStatus.Complete;
        store.SetAttribute(nameof(Order), orderId, nameof(OrderDto.RevisorId), revisorId);
        Changed($"Rendelés jóváhagyva: {order.CustomOrderNumber}", order);
        return order;
    }

    /// <summary>The changed order (500) and the toast about it (5) go to the others.</summary>
    private void Changed(string message, OrderDto order)
    {
        push.SendToOthers(SignalRTags.SendOrderChanged, order);
        push.SendToOthers(SignalRTags.NotificationReceived, new SignalRMessageToClientWithText<OrderDto>(message, order));
    }

    #endregion

    #region Order items and their pallets

    [SignalR(SignalRTags.GetOrderItemDtoById)] public OrderItemDto? GetOrderItemDtoById(int orderItemId) => store.OrderItems.Find(x => x.Id == orderItemId);
    [SignalR(SignalRTags.GetAllOrderItemDtos)] public List<OrderItemDto> GetAllOrderItemDtos() => store.OrderItems;
    [SignalR(SignalRTags.GetAllOrderItemDtoByOrderId)] public List<OrderItemDto> GetAllOrderItemDtoByOrderId(int orderId) => store.OrderItems.Where(x => x.OrderId == orderId).ToList();
    [SignalR(SignalRTags.GetAllOrderItemDtoByProductId)] public List<OrderItemDto> GetAllOrderItemDtoByProductId(int productId) => store.OrderItems.Where(x => x.ProductId == productId).ToList();

    [SignalR(SignalRTags.GetAllOrderItemPallets)] public List<OrderItemPallet> GetAllOrderItemPallets() => store.OrderItemPallets;
    [SignalR(SignalRTags.GetOrderItemPalletById)] public OrderItemPallet? GetOrderItemPalletById(int orderItemPalletId) => store.OrderItemPallets.Find(x => x.Id == orderItemPalletId);
    [SignalR(SignalRTags.GetAllOrderItemPalletByOrderItemId)] public List<OrderItemPallet> GetAllOrderItemPalletByOrderItemId(int orderItemId) => store.OrderItemPallets.Where(x => x.OrderItemId == orderItemId).ToList();
    [SignalR(SignalRTags.GetAllOrderItemPalletByProductId)] public List<OrderItemPallet> GetAllOrderItemPalletByProductId(int productId) => store.OrderItemPallets.Where(x => x.OrderItemDto?.ProductId == productId).ToList();
    [SignalR(SignalRTags.GetAllOrderItemPalletByOrderId)] public List<OrderItemPallet> GetAllOrderItemPalletByOrderId(int orderId) => store.OrderItemPallets.Where(x => x.OrderItemDto?.OrderId == orderId).ToList();

    /// <summary>
    /// Upserts a weighed pallet (a RevisorId marks it audited); the pallet (503) and its order item
    /// (501) go to the others. A pallet of an unknown order item answers null and nothing is pushed.
    /// </summary>
    [SignalR(SignalRTags.AddOrUpdateMeasuredOrderItemPallet)]
    public OrderItemPallet? AddOrUpdateMeasuredOrderItemPallet(OrderItemPallet orderItemPallet)
    {
        var item = store.OrderItems.Find(x => x.Id == orderItemPallet.OrderItemId);
        if (item == null) return null;

        var saved = store.SavePallet(store.OrderItemPallets, orderItemPallet, item.IsMeasurable);
        push.SendToOthers(SignalRTags.SendOrderItemPalletChanged, saved);
        push.SendToOthers(SignalRTags.SendOrderItemChanged, item);
        return saved;
    }

    #endregion
}
