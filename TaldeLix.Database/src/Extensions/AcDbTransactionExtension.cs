/*
 * Wraps a callback in an explicit database transaction on a context. Transaction opens the
 * transaction and runs the body. If the body returns true, CommitTransaction saves changes and
 * commits. If it returns false, the transaction is rolled back and a warning is logged. Failures
 * either return false after logging or propagate, depending on throwException.
 */
using TaldeLix.Core.Consts;
using TaldeLix.Core.Helpers;
using TaldeLix.Core.Server.Loggers;
using TaldeLix.Database.DbContexts;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace TaldeLix.Database.Extensions;

public static class AcDbTransactionExtension
{
    private static IDbContextTransaction OpenTransaction<TDbContext>(this TDbContext ctx)
        where TDbContext : AcDbContextBase
    {
        // The setting stays on the context after this call, so later SaveChanges calls made
        // outside a transaction run without one.
        ctx.Database.AutoTransactionBehavior = AutoTransactionBehavior.Never;

        return ctx.Database.BeginTransaction();
    }

    private static bool CommitTransaction<TDbContext>(this TDbContext ctx, bool throwException = false)
        where TDbContext : AcDbContextBase
    {
        var successful = false;
        var transaction = ctx.Database?.CurrentTransaction;

        if (transaction == null) return false;

        try
        {
            ctx.SaveChanges();

            transaction.Commit();

            successful = true;
        }
        catch (Exception ex)
        {
            var err = $"Transaction({ctx}) transaction ROLLBACK!{AcEnv.NL}";

            // With throwException true, the wrapped exception then propagates through
            // Transaction's catch, which rethrows it; otherwise the error is logged and false is
            // returned.
            transaction.Rollback();

            if (throwException) throw new Exception(err, ex);

            GlobalLogger.Error(err, ex);
        }

        return successful;
    }

    public static Task<bool> TransactionAsync<TDbContext>(this TDbContext ctx, Func<TDbContext, bool> callbackTransactionBody, bool throwException = false)
        where TDbContext : AcDbContextBase
        => TaskHelper.ToThreadPoolTask(() => Transaction(ctx, callbackTransactionBody, throwException));

    public static bool Transaction<TDbContext>(this TDbContext ctx, Func<TDbContext, bool> callbackTransactionBody, bool throwException = false)
        where TDbContext : AcDbContextBase
    {
        var successful = false;

        try
        {
            // Disposing the transaction at the end of this block rolls it back if it was neither
            // committed nor rolled back.
            using var tran = OpenTransaction(ctx);

            if (callbackTransactionBody(ctx))
            {
                successful = CommitTransaction(ctx, throwException);
            }
            else
            {
                tran.Rollback();
                GlobalLogger.Warning($"Transaction({ctx}) transaction ROLLBACK!");
            }
        }
        catch (Exception ex)
        {
            if (throwException) throw;

            successful = false;
            GlobalLogger.Error($"Transaction({ctx}) transaction error...{AcEnv.NL}", ex);
        }

        return successful;
    }
}
