/*
 * Keeps lists of id-bearing items in step with incoming items: each update finds the item's
 * position by id with FindIndex. UpdateCollectionByIndex then removes, replaces or appends the
 * item and reports which of these happened as a TrackingState. The batch overload passes items one
 * at a time to the single-item Guid overload, so later items see what earlier ones changed. The
 * remaining methods are index helpers and a search over a sorted list.
 */
using TaldeLix.Core.Enums;
using TaldeLix.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace TaldeLix.Core.Extensions;

public static class CollectionExtensions
{
    /// <summary>
    /// Items are applied in order; an exception from the single-item overload, such as for an empty
    /// Id, stops the loop with earlier items already applied.
    /// </summary>
    public static void UpdateCollection<TDataItem>(this IList<TDataItem> source, IList<TDataItem> dataItems, bool isRemove) where TDataItem : IId<Guid>
    {
        if (source == null) throw new ArgumentNullException(nameof(source), "source == null");
        if (dataItems == null) throw new ArgumentNullException(nameof(dataItems), "dataItems == null");

        foreach (var dataItem in dataItems)
        {
            source.UpdateCollection(dataItem, isRemove);
        }
    }

    /// <summary>
    /// Updates collection with dataItem
    /// </summary>
    public static TrackingState UpdateCollection<TDataItem>(this IList<TDataItem> source, TDataItem dataItem, bool isRemove = false) where TDataItem : IId<Guid>
    {
        if (source == null) throw new ArgumentNullException(nameof(source), "source == null");

        // An empty Guid cannot identify an item, so it is rejected before any search.
        if (dataItem.Id.IsNullOrEmpty()) throw new ArgumentNullException(nameof(dataItem), "UpdateCollection->dataItem.Id.IsNullOrEmpty()");

        var indexOfItem = source.FindIndex(x => x.Id == dataItem.Id);

        return source.UpdateCollectionByIndex(indexOfItem, dataItem, isRemove);
    }

    /// <summary>
    /// Works for any struct id; its default value, such as 0 for int or Guid.Empty, is rejected
    /// like an empty Guid.
    /// </summary>
    public static TrackingState UpdateCollectionById<TId>(this IList<IId<TId>> source, IId<TId> dataItem, bool isRemove) where TId : struct
    {
        if (source == null) throw new ArgumentNullException(nameof(source), "source == null");

        var equalityComparer = EqualityComparer<TId>.Default;
        if (equalityComparer.Equals(dataItem.Id, default)) throw new ArgumentNullException(nameof(dataItem), "UpdateCollection->dataItem.Id.IsNullOrEmpty()");

        var indexOfItem = source.FindIndex(x => equalityComparer.Equals(x.Id, dataItem.Id));

        return source.UpdateCollectionByIndex(indexOfItem, dataItem, isRemove);
    }

    /// <summary>
    /// With isRemove set it returns Remove even when index is -1 and nothing was removed; otherwise
    /// a found index is overwritten in place and -1 appends at the end.
    /// </summary>
    public static TrackingState UpdateCollectionByIndex<TDataItem>(this IList<TDataItem> source, int index, TDataItem dataItem, bool isRemove)
    {
        if (isRemove)
        {
            if (index > -1) source.RemoveAt(index);

            return TrackingState.Remove;
        }

        if (index > -1)
        {
            source[index] = dataItem;
            return TrackingState.Update;
        }

        source.Add(dataItem);
        return TrackingState.Add;
    }

    /// <summary>
    /// Linear scan that returns the first match, or -1 when nothing matches or the list is empty.
    /// </summary>
    public static int FindIndex<T>(this IList<T> list, Predicate<T> predicate)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (predicate(list[i])) return i;
        }
        return -1;
    }

    public static bool IsValidIndex<T>(this IList<T>? array, int index)
    {
        return array != null && index >= 0 && index < array.Count;
    }

    public static bool TryGetValue<T>(this IList<T>? array, int index, out T value)
    {
        if (array.IsValidIndex(index))
        {
            value = array![index];
            return true;
        }
        value = default!;
        return false;
    }

    /// <summary>
    /// Expects the list sorted ascending by getKey and returns -1 when the key is absent. Each pass
    /// tests both ends and the middle, then drops the half that cannot hold the key and the end
    /// already tested. For keys 1,3,5,7,9 and key 7 it checks 1 and 9, then mid 5 &lt; 7, so left
    /// becomes 3 and right 3, and list[3] matches.
    /// </summary>
    public static int BinarySearch<TValue, TKey>(this IList<TValue> list, TKey key, Func<TValue, TKey> getKey) where TKey : IComparable
    {
        var left = 0;
        var right = list.Count - 1;

        while (right >= left)
        {
            var item = list[left];
            if (getKey(item).CompareTo(key) == 0) return left;

            item = list[right];
            if (getKey(item).CompareTo(key) == 0) return right;

            var mid = (left + right) / 2;
            item = list[mid];
            var comparsionResult = getKey(item).CompareTo(key);

            if (comparsionResult == 0) return mid;

            if (comparsionResult < 0)
            {
                left = mid + 1;
                right--;
            }
            else
            {
                right = mid - 1;
                left++;
            }
        }

        return -1;
    }
}
