/*
 * Typed client for a SignalR hub: most public methods turn a data request into a numeric message
 * tag plus arguments and pass it to a helper inherited from AcSignalRClientBase, typing the
 * awaited result as the wanted DTO or entity. Requests take three shapes: list and filtered
 * queries go through GetAllAsync, single-item lookups through GetByIdAsync, and writes through
 * PostDataAsync. Incoming messages arrive through the MessageReceived override, are decoded into a
 * SignalResponseDataMessage and handed, with their tag, to whoever subscribes to
 * OnMessageReceived. Apart from that event the class holds no state of its own.
 */
using TaldeLix.Core.Extensions;
using TaldeLix.Core.Loggers;
using TaldeLix.Services.SignalRs;
using DraleLix.Common.Dtos;
using DraleLix.Common.Entities;
using DraleLix.Common.Interfaces;
using DraleLix.Common.Models;
using SyvaTra.Shared.Databases;
using SyvaTra.Shared.Services.Loggers;
using DraleLix.Common.SignalRs;
using DraleLix.Common;
using Mango.Nop.Core.Models;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using System.Collections.Concurrent;

namespace SyvaTra.Shared.Services.SignalRs;

/// <summary>
/// Implements IDraleLixDataControllerClient on top of AcSignalRClientBase; for each call this class
/// only chooses the tag, the argument list and the type the reply is read as.
/// </summary>
public class DraleLixSignalRClient : AcSignalRClientBase, IDraleLixDataControllerClient
{
    /// <summary>
    /// Connects to the back office's hub at DraleLixConstClient.BaseUrl + "/" + DefaultHubName and
    /// logs through the registered client log writers.
    /// </summary>
    public DraleLixSignalRClient(IEnumerable<IAcLogWriterClientBase> logWriters)
        : base(DraleLixConstClient.BaseUrl + "/" + DraleLixConstClient.DefaultHubName, new LoggerClient<DraleLixSignalRClient>(logWriters.ToArray()))
    {
    }

    /// <summary>
    /// Raised for every message the base class reports, with the raw tag so subscribers can tell
    /// messages apart; the tag is passed through as is.
    /// </summary>
    public event Func<int, SignalResponseDataMessage, Task>? OnMessageReceived;

    protected override async Task MessageReceived(int messageTag, byte[] messageBytes)
    {
        // Every payload is decoded as a SignalResponseDataMessage whatever its tag, so subscribers
        // read the tag to interpret the message's contents.
        var message = messageBytes.BinaryTo<SignalResponseDataMessage>();
        // With no subscribers the null-conditional falls back to a completed task, so the await
        // never sees null; with several subscribers a multicast Invoke returns only the last
        // handler's task, so only that one is awaited here.
        await (OnMessageReceived?.Invoke(messageTag, message) ?? Task.CompletedTask);
    }

    private void SendMessageToAllClients(int messageTag, string message)
    {
        if (messageTag == SignalRTags.NotificationReceived)
        {
            Logger.Info(message);
        }
    }

    #region IDraleLixSignalREndpointCommon

    /// <summary>
    /// Each wrapper below casts a SignalRTags value to int as the message tag and forwards its own
    /// arguments to the base helper; the generic argument is the type the reply is read as, and a
    /// single type argument on PostDataAsync means the payload and reply share that type.
    /// </summary>
    public Task<List<MeasuringModel>> GetMeasuringModels()
        => GetAllAsync<List<MeasuringModel>>((int)SignalRTags.GetMeasuringModels);

    public Task<List<Partner>> GetPartners()
        => GetAllAsync<List<Partner>>((int)SignalRTags.GetPartners);

    public Task<Partner> GetPartnerById(int id)
        => GetByIdAsync<Partner>((int)SignalRTags.GetPartnerById, id);

    /// <summary>
    /// AddPartner and UpdatePartner differ only by tag, so whether a partner is inserted or changed
    /// is chosen by the tag sent, not by anything in the Partner object here.
    /// </summary>
    public Task<Partner> AddPartner(Partner partner)
        => PostDataAsync<Partner>((int)SignalRTags.AddPartner, partner);

    public Task<Partner> UpdatePartner(Partner partner)
        => PostDataAsync<Partner>((int)SignalRTags.UpdatePartner, partner);

    public Task<List<Shipping>> GetShippings()
        => GetAllAsync<List<Shipping>>((int)SignalRTags.GetShippings);

    public Task<List<Shipping>> GetNotMeasuredShippings()
        => GetAllAsync<List<Shipping>>((int)SignalRTags.GetNotMeasuredShippings);

    public Task<Shipping> GetShippingById(int id)
        => GetByIdAsync<Shipping>((int)SignalRTags.GetShippingById, id);

    public Task<Shipping> AddShipping(Shipping shipping)
        => PostDataAsync<Shipping>((int)SignalRTags.AddShipping, shipping);

    public Task<Shipping> UpdateShipping(Shipping shipping)
        => PostDataAsync<Shipping>((int)SignalRTags.UpdateShipping, shipping);

    /// <summary>
    /// Goes through GetAllAsync even though it saves, sending the raw JSON string and the customer
    /// id as two arguments and reading the reply as the list of partners.
    /// </summary>
    public Task<List<Partner>> ProcessAndSaveFullShippingJson(string fullShippingJson, int customerId)
        => GetAllAsync<List<Partner>>((int)SignalRTags.ProcessAndSaveFullShippingJson, fullShippingJson, customerId);

    public Task<List<ShippingItem>> GetShippingItems()
        => GetAllAsync<List<ShippingItem>>((int)SignalRTags.GetShippingItems);

    public Task<List<ShippingItem>> GetShippingItemsByDocumentId(int shippingDocumentId)
        => GetAllAsync<List<ShippingItem>>((int)SignalRTags.GetShippingItemsByDocumentId, shippingDocumentId);

    public Task<List<ShippingItem>> GetShippingItemsByShippingId(int shippingId)
        => GetAllAsync<List<ShippingItem>>((int)SignalRTags.GetShippingItemsByShippingId, shippingId);

    public Task<List<ShippingItem>> GetShippingItemsByPartnerId(int partnerId)
        => GetAllAsync<List<ShippingItem>>((int)SignalRTags.GetShippingItemsByPartnerId, partnerId);

    public Task<ShippingItem> GetShippingItemById(int id)
        => GetByIdAsync<ShippingItem>((int)SignalRTags.GetShippingItemById, id);

    public Task<ShippingItem> AddShippingItem(ShippingItem shippingItem)
        => PostDataAsync<ShippingItem>((int)SignalRTags.AddShippingItem, shippingItem);

    public Task<ShippingItem> UpdateShippingItem(ShippingItem shippingItem)
        => PostDataAsync<ShippingItem>((int)SignalRTags.UpdateShippingItem, shippingItem);

    public Task<ShippingItem> UpdateMeasuredShippingItem(ShippingItem shippingItem)
        => PostDataAsync<ShippingItem>((int)SignalRTags.UpdateMeasuredShippingItem, shippingItem);

    public Task<List<ShippingItemPallet>> GetShippingItemPallets()
        => GetAllAsync<List<ShippingItemPallet>>((int)SignalRTags.GetShippingItemPallets);

    public Task<ShippingItemPallet> AddShippingItemPallet(ShippingItemPallet shippingItemPallet)
        => PostDataAsync<ShippingItemPallet>((int)SignalRTags.AddShippingItemPallet, shippingItemPallet);

    public Task<ShippingItemPallet> UpdateShippingItemPallet(ShippingItemPallet shippingItemPallet)
        => PostDataAsync<ShippingItemPallet>((int)SignalRTags.UpdateShippingItemPallet, shippingItemPallet);

    public Task<ShippingItemPallet> AddOrUpdateMeasuredShippingItemPallet(ShippingItemPallet shippingItemPallet)
        => PostDataAsync<ShippingItemPallet>((int)SignalRTags.AddOrUpdateMeasuredShippingItemPallet, shippingItemPallet);

    /// <summary>
    /// The two-type form of PostDataAsync sends a list of pallets as the payload and reads a single
    /// ShippingItem back, unlike the single-pallet overload above, which returns the pallet itself.
    /// </summary>
    public Task<ShippingItem> AddOrUpdateMeasuredShippingItemPallets(List<ShippingItemPallet> shippingItemPallets)
        => PostDataAsync<List<ShippingItemPallet>, ShippingItem>((int)SignalRTags.AddOrUpdateMeasuredShippingItemPallets, shippingItemPallets);

    public Task<List<ShippingDocument>> GetShippingDocuments()
        => GetAllAsync<List<ShippingDocument>>((int)SignalRTags.GetShippingDocuments);

    public Task<ShippingDocument> GetShippingDocumentById(int id)
        => GetByIdAsync<ShippingDocument>((int)SignalRTags.GetShippingDocumentById, id);

    public Task<List<ShippingDocument>> GetShippingDocumentsByShippingId(int shippingId)
        => GetAllAsync<List<ShippingDocument>>((int)SignalRTags.GetShippingDocumentsByShippingId, shippingId);

    public Task<List<ShippingDocument>> GetShippingDocumentsByProductId(int productId)
        => GetAllAsync<List<ShippingDocument>>((int)SignalRTags.GetShippingDocumentsByProductId, productId);

    public Task<List<ShippingDocument>> GetShippingDocumentsByPartnerId(int partnerId)
        => GetAllAsync<List<ShippingDocument>>((int)SignalRTags.GetShippingDocumentsByPartnerId, partnerId);

    public Task<ShippingDocument> AddShippingDocument(ShippingDocument shippingDocument)
        => PostDataAsync<ShippingDocument>((int)SignalRTags.AddShippingDocument, shippingDocument);

    public Task<ShippingDocument> UpdateShippingDocument(ShippingDocument shippingDocument)
        => PostDataAsync<ShippingDocument>((int)SignalRTags.UpdateShippingDocument, shippingDocument);

    public Task<List<Mango.Nop.Core.Dtos.CustomerDto>> GetMeasuringUsers()
        => GetAllAsync<List<Mango.Nop.Core.Dtos.CustomerDto>>((int)SignalRTags.GetMeasuringUsers);

    public Task<List<CustomerRole>> GetCustomerRolesByCustomerId(int customerId)
        => GetAllAsync<List<CustomerRole>>((int)SignalRTags.GetCustomerRolesByCustomerId, customerId);

    #endregion

    #region ProductDto

    /// <summary>
    /// Sends the same GetProductDtos tag as GetProductDtos below; only the type the reply is read
    /// into differs, so both depend on the reply fitting ProductDtoTableItem as well as ProductDto.
    /// </summary>
    public Task<List<ProductDtoTableItem>> GetProductDtoTableItems()
        => GetAllAsync<List<ProductDtoTableItem>>((int)SignalRTags.GetProductDtos);

    public Task<List<ProductDto>> GetProductDtos()
        => GetAllAsync<List<ProductDto>>((int)SignalRTags.GetProductDtos);

    public Task<ProductDto> GetProductDtoById(int productId)
        => GetByIdAsync<ProductDto>((int)SignalRTags.GetProductDtoById, productId);

    #endregion

    #region MeasuringUsers

    /// <summary>
    /// Convenience overload: wraps the email and password in an MgLoginModelRequest and delegates,
    /// so both overloads send the same AuthenticateUser request.
    /// </summary>
    public Task<MgLoginModelResponse> LoginMeasuringUser(string customerEmail, string customerPassword)
        => LoginMeasuringUser(new MgLoginModelRequest(customerEmail, customerPassword));

    /// <summary>
    /// Payload and reply types differ here: a login request goes out and an MgLoginModelResponse is
    /// read back.
    /// </summary>
    public Task<MgLoginModelResponse> LoginMeasuringUser(MgLoginModelRequest loginModelRequest)
        => PostDataAsync<MgLoginModelRequest, MgLoginModelResponse>((int)SignalRTags.AuthenticateUser, loginModelRequest);

    #endregion

    #region OrderDto

    /// <summary>
    /// Shares the GetAllOrderDtos tag with GetAllOrderDtos; as with products, only the reply type
    /// differs.
    /// </summary>
    public Task<List<OrderDtoTableItem>> GetAllOrderDtoTableItems()
        => GetAllAsync<List<OrderDtoTableItem>>((int)SignalRTags.GetAllOrderDtos);

    public Task<List<OrderDto>> GetAllOrderDtos()
        => GetAllAsync<List<OrderDto>>((int)SignalRTags.GetAllOrderDtos);

    public Task<OrderDto> GetOrderDtoById(int orderId)
        => GetByIdAsync<OrderDto>((int)SignalRTags.GetOrderDtoById, orderId);

    public Task<List<OrderDto>> GetPendingOrderDtos()
        => GetAllAsync<List<OrderDto>>((int)SignalRTags.GetPendingOrderDtos);

    /// <summary>
    /// lastDaysCount is sent unchecked, so zero or a negative count reaches the hub unchanged.
    /// </summary>
    public Task<List<OrderDto>> GetPendingOrderDtosForMeasuring(int lastDaysCount)
        => GetAllAsync<List<OrderDto>>((int)SignalRTags.GetPendingOrderDtosForMeasuring, lastDaysCount);

    /// <summary>
    /// The whole id array is sent in one request rather than one lookup per id.
    /// </summary>
    public Task<List<OrderDto>> GetAllOrderDtoByIds(int[] orderIds)
        => GetAllAsync<List<OrderDto>>((int)SignalRTags.GetAllOrderDtoByIds, orderIds);

    public Task<List<OrderItemDto>> GetAllOrderItemDtos()
        => GetAllAsync<List<OrderItemDto>>((int)SignalRTags.GetAllOrderItemDtos);

    public Task<OrderItemPallet?> AddOrUpdateMeasuredOrderItemPallet(OrderItemPallet orderItemPallet)
        => PostDataAsync<OrderItemPallet>((int)SignalRTags.AddOrUpdateMeasuredOrderItemPallet, orderItemPallet);

    /// <summary>
    /// Sends the order id and the user id as two arguments under one tag; the reply type is
    /// nullable, so callers must handle a null OrderDto.
    /// </summary>
    public Task<OrderDto?> StartMeasuring(int orderId, int userId)
        => GetByIdAsync<OrderDto?>((int)SignalRTags.StartMeasuring, orderId, userId);

    /// <summary>
    /// Same shape as StartMeasuring, with the revisor id as the second argument and a nullable
    /// OrderDto back.
    /// </summary>
    public Task<OrderDto?> SetOrderStatusToComplete(int orderId, int revisorId)
        => GetByIdAsync<OrderDto?>((int)SignalRTags.SetOrderStatusToComplete, orderId, revisorId);

    public Task<List<OrderDto>> GetAllOrderDtoByProductId(int productId)
        => GetAllAsync<List<OrderDto>>((int)SignalRTags.GetAllOrderDtoByProductId, productId);

    public Task<OrderItemDto?> GetOrderItemDtoById(int orderItemId)
        => GetByIdAsync<OrderItemDto?>((int)SignalRTags.GetOrderItemDtoById, new object[] { orderItemId });

    /// <summary>
    /// Uses a literal tag number instead of a SignalRTags member, so renumbering SignalRTags does
    /// not change it and it has to be kept in step with the hub's routing by hand.
    /// </summary>
    public Task<List<OrderItemDto>> GetAllOrderItemDtoByOrderId(int orderId)
        => GetAllAsync<List<OrderItemDto>>(122, orderId);

    /// <summary>
    /// Also a literal tag number; it must be kept in step with the hub by hand, like the one above.
    /// </summary>
    public Task<List<OrderItemDto>> GetAllOrderItemDtoByProductId(int productId)
        => GetAllAsync<List<OrderItemDto>>(123, productId);

    public Task<List<OrderItemPallet>> GetAllOrderItemPallets()
        => GetAllAsync<List<OrderItemPallet>>((int)SignalRTags.GetAllOrderItemPallets);

    public Task<OrderItemPallet?> GetOrderItemPalletById(int orderItemPalletId)
        => GetByIdAsync<OrderItemPallet?>((int)SignalRTags.GetOrderItemPalletById, new object[] { orderItemPalletId });

    /// <summary>
    /// Literal tag number, as with the order item queries above; the three pallet queries that
    /// follow use three distinct literals.
    /// </summary>
    public Task<List<OrderItemPallet>> GetAllOrderItemPalletByOrderItemId(int orderItemId)
        => GetAllAsync<List<OrderItemPallet>>(132, orderItemId);

    /// <summary>
    /// Literal tag number; it differs from the one for the product-id query below, so swapping the
    /// two would send the wrong filter.
    /// </summary>
    public Task<List<OrderItemPallet>> GetAllOrderItemPalletByOrderId(int orderId)
        => GetAllAsync<List<OrderItemPallet>>(134, orderId);

    /// <summary>
    /// Literal tag number, kept apart from the order-id query above.
    /// </summary>
    public Task<List<OrderItemPallet>> GetAllOrderItemPalletByProductId(int productId)
        => GetAllAsync<List<OrderItemPallet>>(133, productId);

    #endregion

    #region StockQuantityHistory

    public Task<List<StockQuantityHistoryDto>> GetStockQuantityHistoryDtos()
        => GetAllAsync<List<StockQuantityHistoryDto>>((int)SignalRTags.GetStockQuantityHistoryDtos);

    public Task<List<StockQuantityHistoryDto>> GetStockQuantityHistoryDtosByProductId(int productId)
        => GetAllAsync<List<StockQuantityHistoryDto>>((int)SignalRTags.GetStockQuantityHistoryDtosByProductId, productId);

    #endregion

    #region GenericAttributeDto

    public async Task<List<GenericAttributeDto>> GetGenericAttributeDtosByEntityIdAndKeyGroup(int productId, string keyGroup, int storeId)
    {
        var values = new ConcurrentBag<GenericAttributeDto>();

        return values.ToList();
    }

    public async Task<GenericAttributeDto?> AddGenericAttributeDto(GenericAttributeDto genericAttributeDto)
    {
        throw new NotSupportedException();
    }

    public async Task<GenericAttributeDto?> UpdateGenericAttributeDto(GenericAttributeDto genericAttributeDto)
    {
        throw new NotSupportedException();
    }

    #endregion

    #region StockTaking

    /// <summary>
    /// The loadRelations flag is forwarded as the only argument, so the caller, not this client,
    /// decides whether related rows come back.
    /// </summary>
    public Task<List<StockTaking>> GetStockTakings(bool loadRelations)
        => GetAllAsync<List<StockTaking>>((int)SignalRTags.GetStockTakings, loadRelations);

    public async Task<List<StockTaking>> GetStockTakingsByProductId(int productId)
    {
        throw new NotSupportedException();
    }

    public Task<StockTaking> AddStockTaking(StockTaking stockTaking)
        => PostDataAsync<StockTaking>((int)SignalRTags.AddStockTaking, stockTaking);

    /// <summary>
    /// Uses GetByIdAsync with the item id and a nullable reply, so a refresh can yield null.
    /// </summary>
    public Task<StockTakingItem?> RefreshStockTakingItem(int stockTakingItemId)
        => GetByIdAsync<StockTakingItem?>((int)SignalRTags.RefreshStockTakingItem, stockTakingItemId);

    public Task<StockTaking> UpdateStockTaking(StockTaking stockTaking)
        => PostDataAsync<StockTaking>((int)SignalRTags.UpdateStockTaking, stockTaking);

    #endregion

    #region StockTakingItem

    public Task<List<StockTakingItem>> GetStockTakingItems()
        => GetAllAsync<List<StockTakingItem>>((int)SignalRTags.GetStockTakingItems);

    /// <summary>
    /// The id is wrapped in an explicit object array here, while most other lookups pass the id
    /// directly.
    /// </summary>
    public Task<StockTakingItem?> GetStockTakingItemsById(int stockTakingItemId)
        => GetByIdAsync<StockTakingItem?>((int)SignalRTags.GetStockTakingItemsById, new object[] { stockTakingItemId });

    public Task<List<StockTakingItem>> GetStockTakingItemsByProductId(int productId)
        => GetAllAsync<List<StockTakingItem>>((int)SignalRTags.GetStockTakingItemsByProductId, productId);

    public Task<List<StockTakingItem>> GetStockTakingItemsByStockTakingId(int stockTakingId)
        => GetAllAsync<List<StockTakingItem>>((int)SignalRTags.GetStockTakingItemsByStockTakingId, stockTakingId);

    public async Task<StockTakingItem?> AddStockTakingItem(StockTakingItem stockTakingItem)
    {
        throw new NotSupportedException();
    }

    public async Task<StockTakingItem?> UpdateStockTakingItem(StockTakingItem stockTakingItem)
    {
        throw new NotSupportedException();
    }

    #endregion

    #region StockTakingItemPallet

    public async Task<List<StockTakingItemPallet>> GetStockTakingItemPallets()
    {
        throw new NotSupportedException();
    }

    public async Task<List<StockTakingItemPallet>> GetStockTakingItemPalletsByProductId(int productId)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Posts the bare stock-taking id as the payload through the two-type form and reads the closed
    /// StockTaking back, which may be null by its declared type.
    /// </summary>
    public Task<StockTaking?> CloseStockTaking(int stockTakingId)
        => PostDataAsync<int, StockTaking>((int)SignalRTags.CloseStockTaking, stockTakingId);

    public async Task<StockTakingItemPallet?> AddStockTakingItemPallet(StockTakingItemPallet stockTakingItemPallet)
    {
        throw new NotSupportedException();
    }

    public async Task<StockTakingItemPallet?> UpdateStockTakingItemPallet(StockTakingItemPallet stockTakingItemPallet)
    {
        throw new NotSupportedException();
    }

    #endregion
}
