/*
 * An abstract base for observable SignalR-backed tables of items with an int Id; its constructor
 * only passes the client, CRUD tags and context ids to the base.
 */
using TaldeLix.Core.Interfaces;
using SyvaTra.Shared.Services.SignalRs;
using TaldeLix.Services.SignalRs;

namespace SyvaTra.Shared.Databases;

public abstract class DatabaseTableBase<TDataItem> : SignalRDataSourceObservable<TDataItem> where TDataItem : class, IId<int>
{
    protected DatabaseTableBase(AcSignalRClientBase signalRClient, SignalRCrudTags signalRCrudTags, params object?[] contextIds) : base(signalRClient, signalRCrudTags, contextIds)
    {
    }
}
