namespace DraleLix.Common.Entities;

/// <summary>
/// ShippingItemPallet.cs holds the rest of the class.
/// </summary>
public partial class ShippingItemPallet
{
    public string? EpcCode { get; set; }
}
