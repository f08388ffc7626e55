/*
 * Keeps a list of tracked data items, at most one per Id. Each entry has a current value, an
 * optional original value and a tracking state. AddTrackingItem is the only way in: it either
 * merges a new state into an existing entry or creates a new one. Every lookup matches entries by
 * Id using the default equality comparer.
 */
using TaldeLix.Core.Enums;
using TaldeLix.Core.Extensions;
using TaldeLix.Core.Interfaces;
using System.Diagnostics.CodeAnalysis;

namespace TaldeLix.Services.Server.SignalRs;

public class ChangeTracking<TDataItem, TId> 
    where TDataItem : class, IId<TId>
    where TId : struct
{
    private readonly EqualityComparer<TId> _equalityComparerId = EqualityComparer<TId>.Default;

    private readonly List<TrackingItem<TDataItem, TId>> _trackingItems = [];

    /// <summary>
    /// An Id equal to default(TId), such as 0 for int or Guid.Empty, counts as having no value.
    /// </summary>
    private bool HasIdValue(TDataItem dataItem) => !_equalityComparerId.Equals(dataItem.Id, default!);

    public int FindIndex(TDataItem newValue) => _trackingItems.FindIndex(x => _equalityComparerId.Equals(x.CurrentValue.Id, newValue.Id));
    
    public bool TryGetTrackingItem(TId id, [NotNullWhen(true)] out TrackingItem<TDataItem, TId>? trackingItem)
    {
        trackingItem = _trackingItems.FirstOrDefault(x => _equalityComparerId.Equals(x.CurrentValue.Id, id));
        return trackingItem != null;
    }
    
    internal TrackingItem<TDataItem, TId>? AddTrackingItem(TrackingState trackingState, TDataItem newValue, TDataItem? originalValue = null)
    {
        // Items without an Id are rejected, because entries are found and merged only by Id.
        if (!HasIdValue(newValue)) throw new ArgumentNullException(nameof(newValue), "currentValue.Id.IsNullOrEmpty()");

        var trackingItemIndex = FindIndex(newValue); 

        TrackingItem<TDataItem, TId>? trackingItem = null;

        if (trackingItemIndex > -1)
        {
            trackingItem = _trackingItems[trackingItemIndex];

            //törlendő és még nem létezik az adatbázisban. Nem tartjuk nyilván, kidobjuk.
            if (trackingState == TrackingState.Deleted && trackingItem.TrackingState == TrackingState.Added)
            {
                // Returning null tells the caller the item is no longer tracked at all.
                _trackingItems.RemoveAt(trackingItemIndex);
                return null;
            }

            // An existing entry keeps its original value. UpdateItem decides how the incoming
            // state combines with the stored one.
            return trackingItem.UpdateItem(trackingState, newValue);
        }
        else
        {
            // If the original equals the new value, for example when both are the same reference,
            // it is cloned. Later edits to the current value then cannot alter the stored
            // original.
            if (originalValue != null && newValue.Equals(originalValue))
                originalValue = TrackingItemHelpers.JsonClone(originalValue);

            trackingItem = new TrackingItem<TDataItem, TId>(trackingState, newValue, originalValue);
            _trackingItems.Add(trackingItem);

            return trackingItem;
        }
    }


    public int Count => _trackingItems.Count;

    internal void Clear() => _trackingItems.Clear();
    public List<TrackingItem<TDataItem, TId>> ToList() => _trackingItems.ToList();

    /// <summary>
    /// Removes by reference, so only the exact entry instance is removed.
    /// </summary>
    internal void Remove(TrackingItem<TDataItem, TId> trackingItem) => _trackingItems.Remove(trackingItem);
}
