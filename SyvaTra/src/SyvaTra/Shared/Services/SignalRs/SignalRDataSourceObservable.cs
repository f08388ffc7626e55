/*
 * Same as the list-backed data source, but it uses an AcObservableCollection as the backing store.
 * The debugger shows its Count, and items must be classes with int ids.
 */
using TaldeLix.Core.Helpers;
using TaldeLix.Core.Interfaces;
using TaldeLix.Services.Server.SignalRs;
using TaldeLix.Services.SignalRs;

namespace SyvaTra.Shared.Services.SignalRs;

[Serializable]
[System.Diagnostics.DebuggerDisplay("Count = {Count}")]
public class SignalRDataSourceObservable<TDataItem>(AcSignalRClientBase signalRClient, SignalRCrudTags signalRCrudTags,
        params object[] contextIds)
    : AcSignalRDataSource<TDataItem, int, AcObservableCollection<TDataItem>>(signalRClient, signalRCrudTags,
        contextIds)
    where TDataItem : class, IId<int>;
