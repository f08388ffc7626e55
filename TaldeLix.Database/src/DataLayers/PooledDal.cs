/*
 * Keeps a process-wide pool of data-access objects in two levels: an outer map keyed by a Guid id
 * and, for each id, an inner map keyed by DAL type. GetDalById returns the stored instance for the
 * same id and type on repeated calls, creating the inner map and the DAL on first use, while
 * Remove drops a whole id at once and empties its inner map.
 */
using TaldeLix.Core.Extensions;
using TaldeLix.Utils.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace TaldeLix.Database.DataLayers;

public sealed class PooledDal
{
    private readonly ConcurrentDictionary<Guid, ConcurrentDictionary<Type, IAcDalBase>> _dataLayersPoolById = new ();

    private static readonly PooledDal Instance = new ();
    private static ConcurrentDictionary<Guid, ConcurrentDictionary<Type, IAcDalBase>> DataLayersPoolById => Instance._dataLayersPoolById;

    public static int Count => DataLayersPoolById.Count;

    public static void Clear() => DataLayersPoolById.Clear();

    public static TDal CreateDal<TDal>() where TDal : IAcDalBase => Activator.CreateInstance<TDal>();

    public static TDal GetDalById<TDal>(Guid id) where TDal : IAcDalBase
    {
        // An id that IsNullOrEmpty reports gives a fresh DAL on each call, and that DAL is never
        // stored in the pool.
        if (id.IsNullOrEmpty()) return CreateDal<TDal>();

        if (DataLayersPoolById.TryGetValue(id, out var dataLayersByType))
            return GetDalByType<TDal>(dataLayersByType);

        dataLayersByType = new ConcurrentDictionary<Type, IAcDalBase>();
        DataLayersPoolById.TryAdd(id, dataLayersByType);

        return GetDalByType<TDal>(dataLayersByType);
    }

    private static TDal GetDalByType<TDal>(ConcurrentDictionary<Type, IAcDalBase> dataLayersByType)
    where TDal : IAcDalBase
    {
        if (dataLayersByType.TryGetValue(typeof(TDal), out var dal))
            return (TDal)dal;

        var newDal = CreateDal<TDal>();
        dataLayersByType.TryAdd(typeof(TDal), newDal);

        return newDal;
    }

    public static bool Remove(Guid id)
    {
        if (!DataLayersPoolById.TryRemove(id, out var layersByType))
            return false;

        layersByType.Clear();

        return true;
    }
}
