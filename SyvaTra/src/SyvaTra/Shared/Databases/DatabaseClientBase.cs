/*
 * An in-memory store with one list per entity type, filled by derived classes through AddTable and
 * read or changed by Id through the public methods. Every lookup goes through GetTableObject; an
 * unregistered type yields null for reads and deletes.
 */
using System.Collections.Concurrent;
using TaldeLix.Core.Extensions;
using TaldeLix.Interfaces.Entities;

namespace SyvaTra.Shared.Databases;

public abstract class DatabaseClientBase
{
    /// <summary>
    /// The dictionary is concurrent, but the lists it holds are changed here without any lock.
    /// </summary>
    private readonly ConcurrentDictionary<Type, object> _database = new();

    protected DatabaseClientBase()
    {
    }

    protected void AddTable<TEntity>(IList<TEntity> table) where TEntity : class, IEntityInt
    {
        // The first registered list for a type wins; later AddTable calls for that type are
        // ignored.
        if (GetTableObject<TEntity>() == null)
        {
            _database.TryAdd(typeof(TEntity), table);
        }
    }

    protected IList<T>? GetTableObject<T>() where T : class, IEntityInt
    {
        return _database.TryGetValue(typeof(T), out var table) ? table as IList<T> : null;
    }

    public IEnumerable<T>? GetRows<T>() where T : class, IEntityInt
    {
        return GetTableObject<T>();
    }

    public T? GetRow<T>(int id) where T : class, IEntityInt
    {
        var table = GetTableObject<T>();
        if (table == null) return default;

        // Returns the first row with a matching Id, so duplicate ids hide later rows.
        return table.FirstOrDefault(x => x.Id == id);
    }

    public T AddRow<T>(T entity) where T : class, IEntityInt
    {
        var table = GetTableObject<T>();
        // Requires the type to be registered by AddTable; otherwise the table is null and Add
        // throws.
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
            AddRow(in table!, entity);
        }
    }

    public T? DeleteRow<T>(int id) where T : class, IEntityInt
    {
        var table = GetTableObject<T>();
        if (table == null) return default;

        // Removes only the first row with a matching Id and returns it; null when the table or the
        // row is missing.
        var index = table.FindIndex(x => x.Id == id);
        if (index < 0) return default;

        var entity = table[index];
        table.RemoveAt(index);

        return entity;
    }
}
