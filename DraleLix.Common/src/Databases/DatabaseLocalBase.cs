/*
 * Keeps an in-memory database as one IList per entity type, stored in a concurrent dictionary
 * keyed by that type. A derived class registers each table through AddTable. The public row
 * methods then find the list by type and read it, append to it or remove from it in place,
 * matching rows by their integer Id.
 */
using TaldeLix.Core.Extensions;
using TaldeLix.Interfaces.Entities;
using System.Collections.Concurrent;

namespace DraleLix.Common.Databases;

public abstract class DatabaseLocalBase
{
    private readonly ConcurrentDictionary<Type, object> _database = new();

    protected void AddTable<TEntity>(IList<TEntity> table) where TEntity : class, IEntityInt
    {
        if (GetTableObject<TEntity>() is not null) return; //már volt ilyen, nem adok hozzá!!!
        _database.TryAdd(typeof(TEntity), table); //új típus
    }

    protected IList<T>? GetTableObject<T>() where T : class, IEntityInt
    {
        return _database.GetValueOrDefault(typeof(T), null) as IList<T>;
    }

    public IEnumerable<T>? GetRows<T>() where T : class, IEntityInt
    {
        return GetTableObject<T>();
    }

    public T? GetRow<T>(int id) where T : class, IEntityInt
    {
        var table = GetTableObject<T>();

        return table?.FirstOrDefault(x => x.Id == id);
    }

    public T AddRow<T>(T entity) where T : class, IEntityInt
    {
        var table = GetTableObject<T>();
        // The type's table must already be registered through AddTable. Rows are appended without
        // any check for duplicate Ids.
        return AddRow(in table!, entity);
    }

    protected T AddRow<T>(in IList<T> table, T entity) where T : class, IEntityInt
    {
        table.Add(entity);
        return entity;
    }

    public void AddRows<T>(IEnumerable<T> entities) where T : class, IEntityInt
    {
        var table = GetTableObject<T>();

        foreach (var entity in entities)
        {
            AddRow(in table, entity);
        }
    }

    public T? DeleteRow<T>(int id) where T : class, IEntityInt
    {
        var table = GetTableObject<T>();
        if (table is null) return null;

        // Only the first row whose Id matches is removed and returned. The result is null when the
        // table or the row is missing.
        var index = table.FindIndex(x => x.Id == id);
        if (index < 0) return null;

        var item = table[index];
        table.RemoveAt(index);
        return item;
    }
}
