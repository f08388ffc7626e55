/*
 * Subclasses Shipping and adds no members, so it carries only the inherited shape.
 */
using DraleLix.Common.Entities;

namespace SyvaTra.Shared.Databases;

public class ShippingTableItem : Shipping
{
}
