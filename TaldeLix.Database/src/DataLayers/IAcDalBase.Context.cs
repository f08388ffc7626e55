/*
 * Declares the data-layer contract: a named layer holding a typed context and a mutex, able to
 * create contexts and close them by reference.
 */
using TaldeLix.Core.Loggers;
using TaldeLix.Database.DbContexts;
using TaldeLix.Core.Interfaces;
using System.Threading;


namespace TaldeLix.Database.DataLayers;

public interface IAcDalBase
{
    string Name { get; }
}

public partial interface IAcDalBase<TDbContext> : IAcDalBase
    where TDbContext : AcDbContextBase
{
    bool AutoCloseSession { get; set; }
    TDbContext Context { get; }
    Mutex MutexLock { get; }

    TDbContext CreateDbContext();

    void CloseDbContext(ref TDbContext ctx);
} 
