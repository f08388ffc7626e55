/*
 * Closes AcSignalRDataSource over int ids with a List backing store. The SignalR client, CRUD tags
 * and context ids go to the base unchanged.
 */
using TaldeLix.Core.Interfaces;
using TaldeLix.Services.Server.SignalRs;
using TaldeLix.Services.SignalRs;

namespace SyvaTra.Shared.Services.SignalRs;

[Serializable]
[System.Diagnostics.DebuggerDisplay("Count = {Count}")]
public class SignalRDataSourceList<TDataItem>(AcSignalRClientBase signalRClient, SignalRCrudTags signalRCrudTags,
        params object[] contextIds)
    : AcSignalRDataSource<TDataItem, int, List<TDataItem>>(signalRClient, signalRCrudTags, contextIds)
    where TDataItem : class, IId<int>;
