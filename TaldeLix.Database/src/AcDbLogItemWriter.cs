/*
 * Writes each log item straight to the database through a context the writer creates for itself:
 * the item is added and saved at once.
 */
using TaldeLix.Core.Enums;
using TaldeLix.Core.Loggers;
using TaldeLix.Database.DbContexts.Loggers;
using TaldeLix.Entities;
using TaldeLix.Entities.Server.LogItems;

namespace TaldeLix.Database;

public class AcDbLogItemWriter<TLoggerDbContext, TLogItem> : AcLogItemWriterBase<TLogItem>
    where TLoggerDbContext : AcLoggerDbContextBase<TLogItem>
    where TLogItem : class, IAcLogItem
{
    private TLoggerDbContext _ctx = Activator.CreateInstance<TLoggerDbContext>();

    protected AcDbLogItemWriter() : this(null){}

    protected AcDbLogItemWriter(string? categoryName = null) : base(categoryName){ }

    public AcDbLogItemWriter(AppType appType, LogLevel logLevel, string? categoryName = null) : base(appType, logLevel, categoryName) { }

    
    protected override void WriteLogItemCallback(TLogItem logItem)
    {
        _ctx.LogItems.Add(logItem);
        try
        {
            _ctx.SaveChanges();
        }
        catch
        {
            // Detaching the failed item removes it from the long-lived context, so the next
            // SaveChanges does not try to insert it again.
            _ctx.Entry(logItem).State = Microsoft.EntityFrameworkCore.EntityState.Detached;
            throw;
        }
    }
}
