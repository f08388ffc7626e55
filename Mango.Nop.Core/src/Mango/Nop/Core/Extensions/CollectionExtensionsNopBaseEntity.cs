/*
 * Merges BaseEntity items into an existing list by matching Id, handing the found index and the
 * isRemove flag to UpdateCollectionByIndex for the actual change.
 */
using TaldeLix.Core.Extensions;
using TaldeLix.Core.Enums;

using Nop.Core;

namespace Mango.Nop.Core.Extensions;

public static class CollectionExtensionsNopBaseEntity
{
    public static void UpdateBaseEntityCollection<TDataItem>(this IList<TDataItem> source, IList<TDataItem> dataItems, bool isRemove = false) where TDataItem : BaseEntity
    {
        if (source == null) throw new ArgumentNullException(nameof(source), $"{nameof(source)} == null");
        if (dataItems == null) throw new ArgumentNullException(nameof(dataItems), $"{nameof(dataItems)} == null");

        // Items are applied one at a time in input order, so a later item with the same Id sees
        // the list as already changed by earlier ones; each per-item TrackingState is discarded.
        foreach (var dataItem in dataItems)
        {
            UpdateBaseEntityCollection(source, dataItem, isRemove);
        }
    }

    public static TrackingState UpdateBaseEntityCollection<TDataItem>(this IList<TDataItem> source, TDataItem dataItem, bool isRemove) where TDataItem : BaseEntity
    {
        if (source == null) throw new ArgumentNullException(nameof(source), $"{nameof(source)} == null");

        // Only Id is compared, so two different objects with equal Id count as the same entity.
        var i = source.FindIndex(x => x.Id == dataItem.Id);
        return source.UpdateCollectionByIndex(i, dataItem, isRemove);
    }
}
