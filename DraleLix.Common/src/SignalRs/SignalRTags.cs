/*
 * Integer tags for SignalR messages, extending the base tag set. Tags are grouped by entity in
 * blocks of about ten, with reads first; in most blocks that have them, add sits at offset 5 and
 * update at offset 6. Tags from 500 to 540 carry the Send prefix. Every value in this class is
 * distinct, and a new tag should stay distinct so no two names share a value.
 */
using TaldeLix.Services.SignalRs;

namespace DraleLix.Common.SignalRs;

public class SignalRTags : AcSignalRTags
{
    /// <summary>
    /// The largest int, placed above every numbered range.
    /// </summary>
    public const int GetSiteViewModelByUserId = int.MaxValue;
    public const int NotificationReceived = 5;
    public const int GetMeasuringModels = 10;

    public const int GetPartners = 20;
    public const int GetPartnerById = 21;
    public const int AddPartner = 25;
    public const int UpdatePartner = 26;

    public const int GetShippings = 40;
    public const int GetNotMeasuredShippings = 41;
    public const int GetShippingById = 42;
    public const int AddShipping = 45;
    public const int UpdateShipping = 46;
    public const int ProcessAndSaveFullShippingJson = 48;

    /// <summary>
    /// Shipping-item tags use the whole 50–58 range: five reads, then add, update, measured update
    /// and remove.
    /// </summary>
    public const int GetShippingItems = 50;
    public const int GetShippingItemById = 51;
    public const int GetShippingItemsByDocumentId = 52;
    public const int GetShippingItemsByShippingId = 53;
    public const int GetShippingItemsByPartnerId = 54;
    public const int AddShippingItem = 55;
    public const int UpdateShippingItem = 56;
    public const int UpdateMeasuredShippingItem = 57;
    public const int RemoveShippingItem = 58;

    /// <summary>
    /// Shipping-document tags fill 60–67: five reads, then add, update and remove.
    /// </summary>
    public const int GetShippingDocuments = 60;
    public const int GetShippingDocumentById = 61;
    public const int GetShippingDocumentsByShippingId = 62;
    public const int GetShippingDocumentsByProductId = 63;
    public const int GetShippingDocumentsByPartnerId = 64;
    public const int AddShippingDocument = 65;
    public const int UpdateShippingDocument = 66;
    public const int RemoveShippingDocument = 67;

    public const int GetMeasuringUsers = 70;
    public const int GetCustomerDtoById = 71;
    public const int GetCustomerRolesByCustomerId = 72;

    public const int GetProductDtos = 80;
    public const int GetProductDtoById = 81;
    public const int GetAllMeasuringProductDtos = 82;
    public const int GetMeasuringProductDtoById = 83;

    /// <summary>
    /// Shipping-item pallet tags start at 94, so 90–93 are unused here. 97 and 98 are the single
    /// and list forms of add-or-update.
    /// </summary>
    public const int GetShippingItemPallets = 94;
    public const int AddShippingItemPallet = 95;
    public const int UpdateShippingItemPallet = 96;
    public const int AddOrUpdateMeasuredShippingItemPallet = 97;
    public const int AddOrUpdateMeasuredShippingItemPallets = 98;

    /// <summary>
    /// Order tags run 111–119 and order-item tags continue directly at 120, so the order block has
    /// no free value above 119.
    /// </summary>
    public const int GetAllOrderDtos = 111;
    public const int GetOrderDtoById = 112;
    public const int GetAllOrderDtoByIds = 113;
    public const int GetPendingOrderDtos = 114;
    public const int GetAllOrderDtoByProductId = 115;
    public const int GetPendingOrderDtosForMeasuring = 116;
    public const int GetOrderDatesForMeasuring = 117;
    public const int StartMeasuring = 118;
    public const int SetOrderStatusToComplete = 119;

    public const int GetOrderItemDtoById = 120;
    public const int GetAllOrderItemDtos = 121;
    public const int GetAllOrderItemDtoByOrderId = 122;
    public const int GetAllOrderItemDtoByProductId = 123;

    /// <summary>
    /// Order-item pallet tags mirror the shipping-item pallet ones: add at 135, update at 136, and
    /// the single and list add-or-update forms at 137 and 138.
    /// </summary>
    public const int GetAllOrderItemPallets = 130;
    public const int GetOrderItemPalletById = 131;
    public const int GetAllOrderItemPalletByOrderItemId = 132;
    public const int GetAllOrderItemPalletByProductId = 133;
    public const int GetAllOrderItemPalletByOrderId = 134;
    public const int AddOrderItemPallet = 135;
    public const int UpdateOrderItemPallet = 136;
    public const int AddOrUpdateMeasuredOrderItemPallet = 137;
    public const int AddOrUpdateMeasuredOrderItemPallets = 138;

    public const int GetStockQuantityHistoryDtos = 150;
    public const int GetStockQuantityHistoryDtosByProductId = 151;

    /// <summary>
    /// Generic attribute add and update sit at 168 and 169, not at offsets 5 and 6.
    /// </summary>
    public const int GetGenericAttributeDtos = 160;
    public const int GetGenericAttributeDtosByEntityIdAndKeyGroup = 161;
    public const int AddGenericAttributeDto = 168;
    public const int UpdateGenericAttributeDto = 169;

    /// <summary>
    /// Stock-taking tags fill 170–179 completely, mixing header and item operations.
    /// </summary>
    public const int GetStockTakings = 170;
    public const int AddStockTaking = 171;
    public const int RefreshStockTakingItem = 172;
    public const int UpdateStockTaking = 173;
    public const int CloseStockTaking = 174;
    public const int GetStockTakingItems = 175;
    public const int GetStockTakingItemsById = 176;
    public const int GetStockTakingItemsByProductId = 177;
    public const int GetStockTakingItemsByStockTakingId = 178;
    public const int AddOrUpdateMeasuredStockTakingItemPallet = 179;

    /// <summary>
    /// Authentication tags sit apart at 195 and 200.
    /// </summary>
    public const int AuthenticateUser = 195;
    public const int RefreshToken = 200;

    /// <summary>
    /// Send tags come in ranges per entity group: order ones at 500–503, shipping ones at 520–523
    /// and product at 540.
    /// </summary>
    public const int SendOrderChanged = 500;
    public const int SendOrderItemChanged = 501;
    public const int SendOrderItemDeleted = 502;
    public const int SendOrderItemPalletChanged = 503;

    public const int SendShippingChanged = 520;
    public const int SendShippingItemChanged = 521;
    public const int SendShippingDocumentChanged = 522;
    public const int SendShippingItemPalletChanged = 523;

    public const int SendProductChanged = 540;

    /// <summary>
    /// Log lookup sits alone at 1000.
    /// </summary>
    public const int GetAllLogItemsByFilterText = 1000;
}
