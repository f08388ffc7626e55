using TaldeLix.Entities.Server.LogItems;
using Microsoft.EntityFrameworkCore;

namespace TaldeLix.Database.DbSets.Loggers;

/// <summary>
/// Contract for a context that exposes a LogItems table set.
/// </summary>
public interface IAcLogItemDbSetBase<TLogItem> where TLogItem : class, IAcLogItem
{
    DbSet<TLogItem> LogItems { get; set; }
}
