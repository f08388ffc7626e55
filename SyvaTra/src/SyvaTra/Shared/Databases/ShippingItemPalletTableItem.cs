/*
 * A ShippingItemPallet subclass that adds only a parameterless constructor.
 */
using DraleLix.Common.Entities;

namespace SyvaTra.Shared.Databases;

public class ShippingItemPalletTableItem : ShippingItemPallet
{
    public ShippingItemPalletTableItem()
    {
    }
}
