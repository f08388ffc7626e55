/*
 * Merges an incoming JSON array into an existing list of Id-bearing items instead of replacing the
 * list. ReadJson indexes the current items by a semantic id built from a per-type number and the
 * item's Id. It then walks the incoming array, populating matched items in place or creating new
 * ones, and finally appends the existing items the array did not mention. Only reading is
 * supported; writing throws.
 */
using TaldeLix.Core.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace TaldeLix.Core.Serializers.Jsons;

public class IdAwareCollectionMergeConverter<TItem, TId> : JsonConverter where TItem : class, IId<TId>, new() where TId : struct
{
    /// <summary>
    /// Computed once per closed generic type, so every Id of TItem gets the same top 16 bits in its
    /// semantic id.
    /// </summary>
    private static readonly int CachedTypeId = TypeCache.GetTypeId(typeof(TItem));
    private static readonly EqualityComparer<TId> IdComparer = EqualityComparer<TId>.Default;

    public override bool CanRead => true;
    public override bool CanWrite => false;

    public override bool CanConvert(Type objectType)
        => typeof(ICollection<TItem>).IsAssignableFrom(objectType)
        || typeof(IEnumerable<TItem>).IsAssignableFrom(objectType);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static long GetSemanticId(TId id) => TypeCache.CreateSemanticId(CachedTypeId, TypeCache.IdToLong(id));

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        // A JSON null leaves the current collection untouched rather than clearing it.
        if (reader.TokenType == JsonToken.Null) return existingValue;

        // Without an existing IList there is nothing to merge into, so the array is deserialized
        // as a fresh collection.
        var list = existingValue as IList;
        if (list == null)
        {
            var jArray = JArray.Load(reader);
            return jArray.ToObject(objectType, serializer);
        }

        var isFixedSize = list.IsFixedSize;
        var jArrayIncoming = JArray.Load(reader);
        int incomingCount = jArrayIncoming.Count;
        int existingCount = list.Count;

        // Phase 1: Seed the Lookup Dictionary with existing items using Semantic IDs
        var existingByIdDict = new Dictionary<long, TItem>(existingCount);
        for (int i = 0; i < existingCount; i++)
        {
            // Items whose Id equals default count as having no Id. They are not indexed, and since
            // the list is cleared later, they are not carried over.
            if (list[i] is TItem existingItem && !IdComparer.Equals(existingItem.Id, default))
                existingByIdDict[GetSemanticId(existingItem.Id)] = existingItem;
        }

        // Phase 2: Build the "final" list
        var mergedList = new List<TItem>(incomingCount + existingCount);
        // Tracks semantic ids already placed, so an Id that appears twice in the incoming array,
        // or in both arrays, is added only once.
        var seenIds = new HashSet<long>(incomingCount);

        // Example: existing [A(Id 1), B(Id 2)] and incoming [{Id:2}, {Id:3}] yield [B populated in
        // place, new item 3, A].
        for (int i = 0; i < incomingCount; i++)
        {
            var token = jArrayIncoming[i];
            TItem mergedItem = null;

            if (token is JObject obj)
            {
                var incomingId = IdExtractor.GetIdFromJToken<TId>(obj);
                bool hasId = !IdComparer.Equals(incomingId, default);

                long semanticId = hasId ? GetSemanticId(incomingId) : 0L;
                TItem existingItemToPopulate = (hasId && existingByIdDict.TryGetValue(semanticId, out var e)) ? e : null;

                if (existingItemToPopulate != null)
                {
                    using (var subReader = obj.CreateReader())
                    {
                        // Populate mutates the existing object, so references held elsewhere see
                        // the merged values.
                        serializer.Populate(subReader, existingItemToPopulate);
                        mergedItem = existingItemToPopulate;
                    }
                }
                else
                {
                    mergedItem = obj.ToObject<TItem>(serializer);
                }
            }
            else
            {
                mergedItem = token.ToObject<TItem>(serializer);
            }

            if (mergedItem == null) continue;

            var id = mergedItem.Id;
            if (!IdComparer.Equals(id, default))
            {
                if (seenIds.Add(GetSemanticId(id)))
                    mergedList.Add(mergedItem);
            }
            else
            {
                mergedList.Add(mergedItem);
            }
        }

        // Phase 3: Add remaining items from existing list
        foreach (var kvp in existingByIdDict)
        {
            if (seenIds.Add(kvp.Key))
                mergedList.Add(kvp.Value);
        }

        // Fixed-size lists such as arrays cannot be grown, so a new array is returned and the
        // existing one is left unchanged.
        if (isFixedSize)
        {
            var array = new TItem[mergedList.Count];
            mergedList.CopyTo(array);
            return array;
        }

        // Otherwise the caller's own list instance is refilled in place and returned.
        list.Clear();
        if (list is List<TItem> typed)
        {
            typed.EnsureCapacity(mergedList.Count);
            typed.AddRange(mergedList);
        }
        else
        {
            for (int i = 0; i < mergedList.Count; i++) list.Add(mergedList[i]);
        }

        return list;
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        => throw new InvalidOperationException("IdAwareCollectionMergeConverter is read-only.");
}
