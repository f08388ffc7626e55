/*
 * Runs a callback against a context, logging any exception it throws and rethrowing it wrapped;
 * the async variant runs this on the thread pool.
 */
using TaldeLix.Core.Consts;
using TaldeLix.Core.Helpers;
using TaldeLix.Core.Server.Loggers;
using TaldeLix.Database.DbContexts;
using TaldeLix.Interfaces.Entities;

namespace TaldeLix.Database.Extensions;

public static class AcDbSessionExtension
{
    public static Task<TResultType> SessionAsync<TDbContext, TResultType>(this TDbContext ctx, Func<TDbContext, TResultType> callback)
        where TDbContext : AcDbContextBase
        => TaskHelper.ToThreadPoolTask(() => Session(ctx, callback));

    public static TResultType Session<TDbContext, TResultType>(this TDbContext ctx, Func<TDbContext, TResultType> callback)
        where TDbContext : AcDbContextBase
    {
        try
        {
            return callback(ctx);
        }
        catch (Exception ex)
        {
            var err = $"Session({ctx}) callback error...{AcEnv.NL}";
            GlobalLogger.Error(err, ex);

            // The new exception's message embeds the original's full text, including its stack
            // trace, but the original is not set as InnerException.
            throw new Exception($"{err}{ex}");
        }
    }

    /// <summary>
    /// An iterator: the callback and its query run only when the result is enumerated, and
    /// exceptions here bypass the logging above.
    /// </summary>
    public static IEnumerable<TEntity> Session<TDbContext, TEntity>(this TDbContext ctx, Func<TDbContext, IQueryable<TEntity>> callback)
        where TDbContext : AcDbContextBase where TEntity : IEntity
    {
        foreach (var entity in callback(ctx))
            yield return entity;
    }
}
