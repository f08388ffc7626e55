/*
 * Declares the async data calls behind the client contract. For partners, shippings, shipping
 * items, item pallets and shipping documents it offers listing, lookup by Id, add and update, plus
 * lookups by a parent Id. It also covers products, stock history, measuring users, customer roles,
 * login, processing an uploaded shipping JSON, and generic attributes. Lookups by Id and adds and
 * updates return nullable results, so callers must handle null rather than assume a row came back.
 */
using DraleLix.Common.Dtos;
using DraleLix.Common.Entities;
using DraleLix.Common.Models;
using Mango.Nop.Core.Dtos;
using Mango.Nop.Core.Models;
using Nop.Core.Domain.Customers;

namespace DraleLix.Common.Interfaces;

public interface IDraleLixDataControllerCommon
{
    Task<List<MeasuringModel>> GetMeasuringModels();

    Task<List<Partner>> GetPartners();
    Task<Partner?> GetPartnerById(int id);
    Task<Partner?> AddPartner(Partner partner);
    Task<Partner?> UpdatePartner(Partner partner);


    Task<List<Shipping>> GetShippings();
    Task<List<Shipping>> GetNotMeasuredShippings();
    Task<Shipping?> GetShippingById(int id);
    Task<Shipping?> AddShipping(Shipping shipping);
    Task<Shipping?> UpdateShipping(Shipping shipping);


    Task<List<ShippingItem>> GetShippingItems();
    Task<List<ShippingItem>> GetShippingItemsByPartnerId(int partnerId);
    Task<List<ShippingItem>> GetShippingItemsByShippingId(int shippingId);
    Task<List<ShippingItem>> GetShippingItemsByDocumentId(int shippingDocumentId);
    Task<ShippingItem?> GetShippingItemById(int id);
    Task<ShippingItem?> AddShippingItem(ShippingItem shippingItem);
    Task<ShippingItem?> UpdateShippingItem(ShippingItem shippingItem);
    /// <summary>
    /// Separate measured variants exist next to the plain updates for items and pallets.
    /// </summary>
    Task<ShippingItem?> UpdateMeasuredShippingItem(ShippingItem shippingItem);

    Task<List<ShippingItemPallet>> GetShippingItemPallets();
    Task<ShippingItemPallet?> AddShippingItemPallet(ShippingItemPallet shippingItemPallet);
    Task<ShippingItemPallet?> UpdateShippingItemPallet(ShippingItemPallet shippingItemPallet);
    Task<ShippingItemPallet?> AddOrUpdateMeasuredShippingItemPallet(ShippingItemPallet shippingItemPallet);
    /// <summary>
    /// Saves a batch of measured pallets in one call and answers with a shipping item rather than
    /// the pallet list.
    /// </summary>
    Task<ShippingItem?> AddOrUpdateMeasuredShippingItemPallets(List<ShippingItemPallet> shippingItemPallets);



    Task<List<ShippingDocument>> GetShippingDocuments();
    Task<ShippingDocument?> GetShippingDocumentById(int id);
    Task<List<ShippingDocument>> GetShippingDocumentsByShippingId(int shippingId);
    Task<List<ShippingDocument>> GetShippingDocumentsByProductId(int productId);
    Task<List<ShippingDocument>> GetShippingDocumentsByPartnerId(int partnerId);
    Task<ShippingDocument?> AddShippingDocument(ShippingDocument shippingDocument);
    Task<ShippingDocument?> UpdateShippingDocument(ShippingDocument shippingDocument);

    /// <summary>
    /// The Task itself is declared nullable, here and on the stock history and generic attribute
    /// lookups below. An implementation may return null instead of a task, so check before
    /// awaiting.
    /// </summary>
    Task<List<CustomerDto>>? GetMeasuringUsers();

    Task<List<CustomerRole>> GetCustomerRolesByCustomerId(int customerId);




    Task<List<ProductDto>> GetProductDtos();
    Task<ProductDto?> GetProductDtoById(int productId);



    Task<List<StockQuantityHistoryDto>>? GetStockQuantityHistoryDtos();
    Task<List<StockQuantityHistoryDto>>? GetStockQuantityHistoryDtosByProductId(int productId);

    /// <summary>
    /// Takes the request model, while the client contract adds an overload with a plain email and
    /// password.
    /// </summary>
    Task<MgLoginModelResponse> LoginMeasuringUser(MgLoginModelRequest loginModelRequest);

    /// <summary>
    /// Processes and saves the all {Shipping} and its shippingItem for new shipping document.
    /// </summary>
    /// <param name="fullShippingJson">A full szalllítólevél json.</param>
    /// <param name="customerId">Customer that uploads a pdf.</param>
    /// <returns>A list with {Partner}</returns>
    Task<List<Partner>> ProcessAndSaveFullShippingJson(string fullShippingJson, int customerId);

    /// <summary>
    /// The lookup combines the entity Id, a key group and a store Id.
    /// </summary>
    Task<List<GenericAttributeDto>>? GetGenericAttributeDtosByEntityIdAndKeyGroup(int productId, string keyGroup, int storeId);
    Task<GenericAttributeDto> AddGenericAttributeDto(GenericAttributeDto genericAttributeDto);
    Task<GenericAttributeDto> UpdateGenericAttributeDto(GenericAttributeDto genericAttributeDto);
}
