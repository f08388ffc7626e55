/*
 * Int-keyed counterpart of the Guid update helpers, reusing FindIndex and UpdateCollectionByIndex
 * from CollectionExtensions.
 */
using System;
using System.Collections.Generic;
using TaldeLix.Core.Enums;
using TaldeLix.Core.Interfaces;

namespace TaldeLix.Core.Extensions
{
    public static class CollectionExtensionsInt
    {
        /// <summary>
        /// Updates collection with dataItem
        /// </summary>
        public static void UpdateCollection<TDataItem>(this IList<TDataItem> source, IList<TDataItem> dataItems, bool isRemove) where TDataItem : IId<int>
        {
            if (source == null) throw new ArgumentNullException(nameof(source), "source == null");
            if (dataItems == null) throw new ArgumentNullException(nameof(dataItems), "dataItems == null");

            foreach (var dataItem in dataItems)
            {
                // Resolves to the int single-item overload, because the Guid overload's constraint
                // excludes IId<int> items.
                source.UpdateCollection(dataItem, isRemove);
            }
        }

        /// <summary>
        /// Updates collection with dataItem
        /// </summary>
        public static TrackingState UpdateCollection<TDataItem>(this IList<TDataItem> source, TDataItem dataItem, bool isRemove = false) where TDataItem : IId<int>
        {
            if (source == null) throw new ArgumentNullException(nameof(source), "source == null");

            // Unlike the Guid version, there is no empty-id check, so an item with Id 0 replaces
            // an existing item with Id 0 or is appended.
            var indexOfItem = source.FindIndex(x => x.Id == dataItem.Id);

            return source.UpdateCollectionByIndex(indexOfItem, dataItem, isRemove);
        }
    }
}
