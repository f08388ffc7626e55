/*
 * Per-pallet measurement of a shipping item, referenced by both id and navigation.
 */
using TaldeLix.Interfaces.Entities;
using DraleLix.Common.Entities;

namespace DraleLix.Common.Interfaces;

public partial interface IShippingItemPallet : IMeasuringItemPalletBase, IEntityInt
{
    int ShippingItemId { get; set; }
    ShippingItem ShippingItem { get; set; }
}
