/*
 * Represents one tracked entry: the latest value, an original value fixed when the entry is
 * created, and a state that UpdateItem merges as changes arrive. The helper makes deep copies,
 * which ChangeTracking uses so an original does not share a reference with the current value.
 */
using TaldeLix.Core.Enums;
using TaldeLix.Core.Extensions;
using TaldeLix.Core.Interfaces;

namespace TaldeLix.Services.Server.SignalRs;

public class TrackingItem<TDataItem, TId>  where TDataItem : class, IId<TId> where TId : struct
{
    public TrackingState TrackingState { get; internal set; }

    public TDataItem CurrentValue { get; internal set; }

    public TDataItem? OriginalValue { get; init; }

    public TrackingItem(TrackingState trackingState, TDataItem currentValue, TDataItem? originalValue)
    {
        TrackingState = trackingState;
        CurrentValue = currentValue;
        OriginalValue = originalValue;
    }

    internal TrackingItem<TDataItem, TId> UpdateItem(TrackingState trackingState, TDataItem newValue)
    {
        CurrentValue = newValue;
        // An Added entry stays Added on every later update. Any other state is replaced by the
        // incoming one, so Deleted arriving after another state overwrites it.
        if (TrackingState != TrackingState.Added) TrackingState = trackingState;
        return this;
    }
}

public static class TrackingItemHelpers
{
    /// <summary>
    /// Deep copy (the project's CloneTo), so the copy shares no reference with the source.
    /// </summary>
    public static T JsonClone<T>(T source) where T : class => source.CloneTo<T>()!;
}
