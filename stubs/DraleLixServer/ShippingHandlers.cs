// Stands in for the back-office server the app talks to (not in the repo): goods receipt and the
// shippings admin (partners, shippings, documents, items, pallets).

using DraleLix.Common.Entities;
using DraleLix.Common.Enums;
using DraleLix.Common.Models;
using DraleLix.Common.SignalRs;
using TaldeLix.Core.Extensions;
using TaldeLix.Services.SignalRs;

namespace DraleLixServer;

public class ShippingHandlers(DraleLixStore store)
{
    [SignalR(SignalRTags.GetMeasuringModels)]
    public List<MeasuringModel> GetMeasuringModels() => store.Shippings.Where(x => !x.IsAllMeasured)
        .Select(x => new MeasuringModel(x, x.ShippingDocuments.Select(d => d.Partner!).Distinct().ToList(), x.ShippingDocuments.SelectMany(d => d.ShippingItems!).ToList(), x.ShippingDocuments)
            { Name = $"{x.ShippingDate:yyyy-MM-dd} {x.LicencePlate}" })
        .ToList();

    #region Partners

    [SignalR(SignalRTags.GetPartners)] public List<Partner> GetPartners() => store.Partners;
    [SignalR(SignalRTags.GetPartnerById)] public Partner? GetPartnerById(int id) => store.Partners.Find(x => x.Id == id);
    [SignalR(SignalRTags.AddPartner)] public Partner AddPartner(Partner partner) => store.Save(store.Partners, partner);
    [SignalR(SignalRTags.UpdatePartner)] public Partner UpdatePartner(Partner partner) => store.Save(store.Partners, partner);

    #endregion

    #region Shippings

    [SignalR(SignalRTags.GetShippings)] public List<Shipping> GetShippings() => store.Shippings;
    [SignalR(SignalRTags.GetNotMeasuredShippings)] public List<Shipping> GetNotMeasuredShippings() => store.Shippings.Where(x => !x.IsAllMeasured).ToList();
    [SignalR(SignalRTags.GetShippingById)] public Shipping? GetShippingById(int id) => store.Shippings.Find(x => x.Id == id);
    [SignalR(SignalRTags.AddShipping)] public Shipping AddShipping(Shipping shipping) => store.Save(store.Shippings, shipping);
    [SignalR(SignalRTags.UpdateShipping)] public Shipping UpdateShipping(Shipping shipping) => store.Save(store.Shippings, shipping);

    /// <summary>
    /// The upload of a shipping document as JSON: one partner or a list of them, each with its new
    /// ShippingDocuments and their ShippingItems. A partner already stored (same tax id or name) is
    /// reused. Answers the partners, each with only the documents just saved.
    /// </summary>
    [SignalR(SignalRTags.ProcessAndSaveFullShippingJson)]
    public List<Partner> ProcessAndSaveFullShippingJson(string fullShippingJson, int customerId)
    {
        var parsedPartners = fullShippingJson.TrimStart().StartsWith('[') ? fullShippingJson.JsonTo<List<Partner>>() : [fullShippingJson.JsonTo<Partner>()];
        var result = new List<Partner>();

        foreach (var parsed in parsedPartners)
        {
            var documents = parsed.ShippingDocuments ?? [];
            parsed.ShippingDocuments = null;
            var partner = store.Partners.Find(x => !string.IsNullOrWhiteSpace(parsed.TaxId) ? x.TaxId == parsed.TaxId : x.Name == parsed.Name);
            if (partner == null)
            {
                parsed.Id = 0;
                partner = store.Save(store.Partners, parsed);
            }

            foreach (var document in documents)
            {
                var items = document.ShippingItems ?? [];
                document.Id = 0;
                document.PartnerId = partner.Id;
                SaveDocument(document);
                foreach (var item in items)
                {
                    item.Id = 0;
                    item.ShippingDocumentId = document.Id;
                    SaveItem(item);
                }
            }

            var answer = DraleLixStore.Shallow(partner);
            answer.ShippingDocuments = documents;
            result.Add(answer);
        }

        return result;
    }

    #endregion

    #region Shipping documents

    [SignalR(SignalRTags.GetShippingDocuments)] public List<ShippingDocument> GetShippingDocuments() => store.ShippingDocuments;
    [SignalR(SignalRTags.GetShippingDocumentById)] public ShippingDocument? GetShippingDocumentById(int id) => store.ShippingDocuments.Find(x => x.Id == id);
    [SignalR(SignalRTags.GetShippingDocumentsByShippingId)] public List<ShippingDocument> GetShippingDocumentsByShippingId(int shippingId) => store.ShippingDocuments.Where(x => x.ShippingId == shippingId).ToList();
    [SignalR(SignalRTags.GetShippingDocumentsByProductId)] public List<ShippingDocument> GetShippingDocumentsByProductId(int productId) => store.ShippingDocuments.Where(x => x.ShippingItems!.Any(i => i.ProductId == productId)).ToList();
    [SignalR(SignalRTags.GetShippingDocumentsByPartnerId)] public List<ShippingDocument> GetShippingDocumentsByPartnerId(int partnerId) => store.ShippingDocuments.Where(x => x.PartnerId == partnerId).ToList();
    [SignalR(SignalRTags.AddShippingDocument)] public ShippingDocument AddShippingDocument(ShippingDocument document) => SaveDocument(document);
    [SignalR(SignalRTags.UpdateShippingDocument)] public ShippingDocument UpdateShippingDocument(ShippingDocument document) => SaveDocument(document);

    private ShippingDocument SaveDocument(ShippingDocument document)
    {
        store.Save(store.ShippingDocuments, document);
        DraleLixStore.RollUpShippingDocument(document);
        return document;
    }

    /// <summary>
    /// Removes a document whose items' measuring has not started, with those items; answers the
    /// removed document (null, and nothing removed, otherwise).
    /// </summary>
    [SignalR(SignalRTags.RemoveShippingDocument)]
    public ShippingDocument? RemoveShippingDocument(ShippingDocument document)
    {
        var stored = store.ShippingDocuments.Find(x => x.Id == document.Id);
        if (stored == null || stored.ShippingItems!.Any(x => x.MeasuringStatus != MeasuringStatus.NotStarted)) return null;

        RemoveItems(stored.ShippingItems!);
        store.ShippingDocuments.Remove(stored);
        store.Relink();
        DraleLixStore.RollUpShippingDocument(stored);
        return stored;
    }

    #endregion

    #region Shipping items

    [SignalR(SignalRTags.GetShippingItems)] public List<ShippingItem> GetShippingItems() => store.ShippingItems;
    [SignalR(SignalRTags.GetShippingItemById)] public ShippingItem? GetShippingItemById(int id) => store.ShippingItems.Find(x => x.Id == id);
    [SignalR(SignalRTags.GetShippingItemsByDocumentId)] public List<ShippingItem> GetShippingItemsByDocumentId(int shippingDocumentId) => store.ShippingItems.Where(x => x.ShippingDocumentId == shippingDocumentId).ToList();
    [SignalR(SignalRTags.GetShippingItemsByShippingId)] public List<ShippingItem> GetShippingItemsByShippingId(int shippingId) => store.ShippingItems.Where(x => x.ShippingDocument?.ShippingId == shippingId).ToList();
    [SignalR(SignalRTags.GetShippingItemsByPartnerId)] public List<ShippingItem> GetShippingItemsByPartnerId(int partnerId) => store.ShippingItems.Where(x => x.ShippingDocument?.PartnerId == partnerId).ToList();
    [SignalR(SignalRTags.AddShippingItem)] public ShippingItem AddShippingItem(ShippingItem item) => SaveItem(item);
    [SignalR(SignalRTags.UpdateShippingItem)] public ShippingItem UpdateShippingItem(ShippingItem item) => SaveItem(item);
    [SignalR(SignalRTags.UpdateMeasuredShippingItem)] public ShippingItem UpdateMeasuredShippingItem(ShippingItem item) => SaveItem(item);

    /// <summary>
    /// Stores the item as edited (measured values included), measurable as its product is; its
    /// document and shipping follow.
    /// </summary>
    private ShippingItem SaveItem(ShippingItem item)
    {
        item.IsMeasurable = store.Products.Find(x => x.Id == item.ProductId)?.IsMeasurable ?? item.IsMeasurable;
        store.Save(store.ShippingItems, item);
        DraleLixStore.RollUpShippingDocument(item.ShippingDocument);
        return item;
    }

    /// <summary>
    /// Removes an item whose measuring has not started; answers the removed item (null, and
    /// nothing removed, otherwise). Its document and shipping follow.
    /// </summary>
    [SignalR(SignalRTags.RemoveShippingItem)]
    public ShippingItem? RemoveShippingItem(ShippingItem item)
    {
        var stored = store.ShippingItems.Find(x => x.Id == item.Id);
        if (stored == null || stored.MeasuringStatus != MeasuringStatus.NotStarted) return null;

        RemoveItems([stored]);
        store.Relink();
        DraleLixStore.RollUpShippingDocument(stored.ShippingDocument);
        return stored;
    }

    /// <summary>Removes the items with their pallets (the caller relinks).</summary>
    private void RemoveItems(List<ShippingItem> items)
    {
        store.ShippingItemPallets.RemoveAll(x => items.Any(i => i.Id == x.ShippingItemId));
        store.ShippingItems.RemoveAll(items.Contains);
    }

    #endregion

    #region Shipping item pallets

    [SignalR(SignalRTags.GetShippingItemPallets)] public List<ShippingItemPallet> GetShippingItemPallets() => store.ShippingItemPallets;
    [SignalR(SignalRTags.AddShippingItemPallet)] public ShippingItemPallet? AddShippingItemPallet(ShippingItemPallet pallet) => SavePallet(pallet, false);
    [SignalR(SignalRTags.UpdateShippingItemPallet)] public ShippingItemPallet? UpdateShippingItemPallet(ShippingItemPallet pallet) => SavePallet(pallet, false);
    [SignalR(SignalRTags.AddOrUpdateMeasuredShippingItemPallet)] public ShippingItemPallet? AddOrUpdateMeasuredShippingItemPallet(ShippingItemPallet pallet) => SavePallet(pallet, true);

    [SignalR(SignalRTags.AddOrUpdateMeasuredShippingItemPallets)]
    public ShippingItem? AddOrUpdateMeasuredShippingItemPallets(List<ShippingItemPallet> pallets)
    {
        var saved = pallets.Select(x => SavePallet(x, true)).ToList();
        return saved.LastOrDefault() is { } last ? store.ShippingItems.Find(x => x.Id == last.ShippingItemId) : null;
    }

    /// <summary>Upserts a pallet of an item, then recomputes the item's measured quantity and weights from all its pallets.</summary>
    private ShippingItemPallet? SavePallet(ShippingItemPallet pallet, bool weighed)
    {
        var item = store.ShippingItems.Find(x => x.Id == pallet.ShippingItemId);
        if (item == null) return null;

        var saved = store.SavePallet(store.ShippingItemPallets, pallet, item.IsMeasurable, weighed);
        store.RecomputeShippingItem(item);
        return saved;
    }

    #endregion
}
