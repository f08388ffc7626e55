/*
 * A ShippingItem subclass that adds only a parameterless constructor.
 */
using DraleLix.Common.Entities;

namespace SyvaTra.Shared.Databases;

public class ShippingItemTableItem : ShippingItem
{
    public ShippingItemTableItem()
    {
    }
}
