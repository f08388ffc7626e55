/*
 * A ShippingDocument subclass that adds only a parameterless constructor.
 */
using DraleLix.Common.Entities;

namespace SyvaTra.Shared.Databases;

public class ShippingDocumentTableItem : ShippingDocument
{
    public ShippingDocumentTableItem()
    {
    }
}
