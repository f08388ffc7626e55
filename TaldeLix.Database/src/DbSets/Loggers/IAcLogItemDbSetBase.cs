/*
 * Requires a settable LogItems set of the given log-item type.
 */
using TaldeLix.Entities.Server.LogItems;
using Microsoft.EntityFrameworkCore;

namespace TaldeLix.Database.DbSets.Loggers;

public interface IAcLogItemDbSetBase<TLogItem> where TLogItem : class, IAcLogItem
{
    DbSet<TLogItem> LogItems { get; set; }
}
