/*
 * Holds the active sessions in a thread-safe dictionary keyed by the session item's Id type, so
 * concurrent callers can share it.
 */
using System.Collections.Concurrent;
using TaldeLix.Core;
using TaldeLix.Models.Server.SessionItems;

namespace TaldeLix.Services.Server.SignalRs;

public class AcSessionService<TSessionItem, TSessionItemId> where TSessionItem : IAcSessionItem<TSessionItemId>
{
    public ConcurrentDictionary<TSessionItemId, TSessionItem> Sessions { get; private set; } = new();
}
