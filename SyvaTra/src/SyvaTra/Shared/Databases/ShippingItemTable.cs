/*
 * A SignalR-backed list of shipping item rows; the shorter constructor passes the fixed tag set
 * below, and the longer one lets a caller supply its own.
 */
using SyvaTra.Shared.Services.SignalRs;
using TaldeLix.Services.SignalRs;

namespace SyvaTra.Shared.Databases;

public class ShippingItemTable : SignalRDataSourceList<ShippingItemTableItem>
{
    public ShippingItemTable(AcSignalRClientBase signalRClient, params object?[] contextIds) : this(signalRClient, SignalRCrudTags, contextIds)
    {
    }
    
    public ShippingItemTable(AcSignalRClientBase signalRClient, SignalRCrudTags signalRCrudTags, params object?[] contextIds) : base(signalRClient, signalRCrudTags, contextIds)
    {
    }

    /// <summary>
    /// Static, so every table built through the short constructor shares this one tag set.
    /// </summary>
    private static readonly SignalRCrudTags SignalRCrudTags = new(50, 0, 55, 56, 0);
}
