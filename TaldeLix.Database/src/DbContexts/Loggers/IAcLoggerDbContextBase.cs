/*
 * Marks a logger context as exposing the LogItems set, adding no members.
 */
using TaldeLix.Database.DbSets.Loggers;
using TaldeLix.Entities.Server.LogItems;

namespace TaldeLix.Database.DbContexts.Loggers;

public interface IAcLoggerDbContextBase<TLogItem> : IAcLogItemDbSetBase<TLogItem> where TLogItem : class, IAcLogItem
{
}
