/*
 * Extension methods that run work on a data layer's context while holding that layer's mutex, so
 * callers sharing one IAcDalBase take turns on its context. Each synchronous method takes the lock
 * through UseWaitOne and hands off to the context-level Session or Transaction extensions. Each
 * Async variant runs the synchronous one on the thread pool through TaskHelper. UpdateSafe builds
 * on Transaction to load an entity by Id, copy the given values onto it and commit.
 */
using System.Linq.Expressions;
using TaldeLix.Core.Helpers;
using TaldeLix.Database.DataLayers;
using TaldeLix.Database.DbContexts;
using TaldeLix.Interfaces.Entities;
using Microsoft.EntityFrameworkCore;
using TaldeLix.Utils.Extensions;

namespace TaldeLix.Database.Extensions;

public static class AcDalExtension
{
    public static Task<TResultType> SessionAsync<TDbContext, TResultType>(this IAcDalBase<TDbContext> acDal, Func<TDbContext, TResultType> callback)
        where TDbContext : AcDbContextBase
        => TaskHelper.ToThreadPoolTask(() => Session(acDal, callback));

    public static Task<IEnumerable<TEntity>> SessionAsync<TDbContext, TEntity>(this IAcDalBase<TDbContext> acDal, Func<TDbContext, IQueryable<TEntity>> callback)
          where TDbContext : AcDbContextBase where TEntity : IEntity
        => TaskHelper.ToThreadPoolTask(() => Session(acDal, callback));

    public static TResultType Session<TDbContext, TResultType>(this IAcDalBase<TDbContext> acDal, Func<TDbContext, TResultType> callback)
        where TDbContext : AcDbContextBase
    {
        // The lock is held until w8 is disposed at the end of the method, so the whole callback
        // runs under it.
        using var w8 = acDal.MutexLock.UseWaitOne();

        return acDal.Context.Session(callback);
    }

    /// <summary>
    /// The result is read into a list while the mutex is held, so no enumeration runs outside the
    /// lock.
    /// </summary>
    public static IEnumerable<TEntity> Session<TDbContext, TEntity>(this IAcDalBase<TDbContext> acDal, Func<TDbContext, IQueryable<TEntity>> callback)
        where TDbContext : AcDbContextBase where TEntity : IEntity
    {
        using var w8 = acDal.MutexLock.UseWaitOne();

        return acDal.Context.Session(callback).ToList();
    }


    public static Task<bool> TransactionAsync<TDbContext>(this IAcDalBase<TDbContext> acDal, Func<TDbContext, bool> callbackTransactionBody, bool throwException = false)
        where TDbContext : AcDbContextBase
        => TaskHelper.ToThreadPoolTask(() => Transaction(acDal, callbackTransactionBody, throwException));

    public static bool Transaction<TDbContext>(this IAcDalBase<TDbContext> acDal, Func<TDbContext, bool> callbackTransactionBody, bool throwException = false)
        where TDbContext : AcDbContextBase
    {
        using var w8 = acDal.MutexLock.UseWaitOne();

        return acDal.Context.Transaction(callbackTransactionBody, throwException);
    }

    public static Task<TEntity?> UpdateSafeAsync<TDbContext, TEntity>(this IAcDalBase<TDbContext> acDal, TEntity entity, Func<TDbContext, TEntity, bool>? callbackTransactionBody = null, bool throwException = false)
        where TDbContext : AcDbContextBase
        where TEntity : class, IEntityGuid
        => TaskHelper.ToThreadPoolTask(() => UpdateSafe(acDal, entity, callbackTransactionBody, throwException));

    public static TEntity? UpdateSafe<TDbContext, TEntity>(this IAcDalBase<TDbContext> acDal, TEntity entity, Func<TDbContext, TEntity, bool>? callbackTransactionBody = null, bool throwException = false)
        where TDbContext : AcDbContextBase
        where TEntity : class, IEntityGuid
    {
        TEntity? updateEntity = null;

        // This runs on the context while holding the data layer's mutex, as the other methods here do.
        using var w8 = acDal.MutexLock.UseWaitOne();

        // Returns null both when no row has entity's Id and when the transaction rolls back or
        // fails without throwing.
        if (!acDal.Context.Transaction(ctx =>
            {
                // Looked up inside the transaction; the result is kept in updateEntity so it can
                // be returned after the commit.
                updateEntity = ctx.Set<TEntity>().FirstOrDefault(x => x.Id == entity.Id);

                if (updateEntity is null) return false;

                // SetValues copies scalar property values from the given entity onto the tracked
                // one; navigation properties are not copied.
                ctx.Entry(updateEntity).CurrentValues.SetValues(entity);

                // Without a callback, Update marks the entity Modified so the commit writes all
                // its properties. With one, the callback's bool decides between commit (true) and
                // rollback (false).
                return callbackTransactionBody == null ? ctx.Update(updateEntity).State == EntityState.Modified : callbackTransactionBody(ctx, updateEntity);
            }, throwException))
        {
            return null;
        }

        return updateEntity;
    }
}
