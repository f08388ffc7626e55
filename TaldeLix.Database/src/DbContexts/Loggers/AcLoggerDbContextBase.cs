/*
 * A context base holding a single log-item set. Query tracking is turned off for all queries, so
 * log rows that are read back are not tracked.
 */
using TaldeLix.Database.DbSets.Loggers;
using TaldeLix.Entities.Server.LogItems;
using Microsoft.EntityFrameworkCore;

namespace TaldeLix.Database.DbContexts.Loggers;

public class AcLoggerDbContextBase<TLogItem> : AcDbContextBase, IAcLoggerDbContextBase<TLogItem>
                where TLogItem : class, IAcLogItem
{
    public DbSet<TLogItem> LogItems { get; set; } = null!;

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        base.OnConfiguring(optionsBuilder);

        optionsBuilder.UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking);
    }
}
