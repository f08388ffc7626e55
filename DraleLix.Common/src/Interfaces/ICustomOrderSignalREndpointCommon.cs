/*
 * Declares the async calls of an order endpoint over SignalR. It covers order DTOs, order-item
 * DTOs and order-item pallets, each fetched all at once, by their own Id, or filtered by order,
 * order item or product Id. Further calls save a measured pallet, start measuring an order and
 * mark an order complete.
 */
using DraleLix.Common.Dtos;
using DraleLix.Common.Entities;

namespace DraleLix.Common.Interfaces;

public interface ICustomOrderSignalREndpointCommon
{

    Task<List<OrderDto>> GetAllOrderDtos();
    Task<List<OrderDto>> GetPendingOrderDtos();
    Task<List<OrderDto>> GetPendingOrderDtosForMeasuring(int lastDaysCount);
    Task<List<OrderDto>> GetAllOrderDtoByIds(int[] orderIds);
    Task<OrderDto> GetOrderDtoById(int orderId);
    Task<List<OrderDto>> GetAllOrderDtoByProductId(int productId);

    Task<OrderItemDto> GetOrderItemDtoById(int orderItemId);
    Task<List<OrderItemDto>> GetAllOrderItemDtos();
    Task<List<OrderItemDto>> GetAllOrderItemDtoByOrderId(int orderId);
    Task<List<OrderItemDto>> GetAllOrderItemDtoByProductId(int productId);

    Task<List<OrderItemPallet>> GetAllOrderItemPallets();
    Task<OrderItemPallet> GetOrderItemPalletById(int orderItemPalletId);
    Task<List<OrderItemPallet>> GetAllOrderItemPalletByOrderItemId(int orderItemId);
    Task<List<OrderItemPallet>> GetAllOrderItemPalletByOrderId(int orderId);
    Task<List<OrderItemPallet>> GetAllOrderItemPalletByProductId(int productId);
    Task<OrderItemPallet> AddOrUpdateMeasuredOrderItemPallet(OrderItemPallet orderItemPallet);


    /// <summary>
    /// Each takes the acting customer's Id next to the order Id and returns the resulting order
    /// DTO.
    /// </summary>
    Task<OrderDto> StartMeasuring(int orderId, int userId);
    Task<OrderDto> SetOrderStatusToComplete(int orderId, int revisorId);
}
