/*
 * Bundles one shipping with its partners, items and documents into a single model that can be
 * serialized to JSON through IAcSerializableToJson.
 */
using TaldeLix.Core.Interfaces;
using DraleLix.Common.Entities;

namespace DraleLix.Common.Models;

public class MeasuringModel : IAcSerializableToJson
{

    public string Name { get; set; }
    public Shipping? Shipping { get; set; }
    public List<Partner> Partners { get; set; }
    public List<ShippingItem> ShippingItems { get; set; }
    public List<ShippingDocument> ShippingDocuments { get; set; }

    public MeasuringModel()
    {
    }

    public MeasuringModel(string name) : this()
    {
        Name = name;
    }

    public MeasuringModel(Shipping shipping, List<Partner> partners, List<ShippingItem> shippingItems, List<ShippingDocument> shippingDocuments) : this()
    {
        Shipping = shipping;
        // Only this constructor replaces null lists with empty ones; the other two constructors
        // leave all three lists null.
        Partners = partners ?? [];
        ShippingItems = shippingItems ?? [];
        ShippingDocuments = shippingDocuments ?? [];
    }
}
