/*
 * Abstract EF Core base context that connects derived contexts to SQL Server with lazy-loading
 * proxies, using the "DeveloperDbConnection" string read from AcEnv.AppConfiguration during
 * construction. Each of the four SaveChanges overloads stamps the Created and Modified timestamps
 * on tracked entities before deferring to the base save, so every save path gets the same
 * timestamps.
 */
using TaldeLix.Core.Consts;
using TaldeLix.Interfaces.TimeStampInfo;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.Configuration;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace TaldeLix.Database.DbContexts;

public abstract class AcDbContextBase : DbContext, IAcDbContextBase
{
    /// <summary>
    /// Read in each constructor and used by OnConfiguring; it is null when the configuration has no
    /// such entry.
    /// </summary>
    private readonly string? _connString;

    /// <summary>
    /// A fresh Guid for each context instance, shown by ToString to tell instances apart; derived
    /// types may replace it.
    /// </summary>
    public Guid SessionId { get; protected set; } = Guid.NewGuid();
    public string? Name { get; set; }

    protected AcDbContextBase()
    {
        _connString = AcEnv.AppConfiguration.GetConnectionString("DeveloperDbConnection");
    }

    /// <summary>
    /// Chains to the parameterless constructor so the connection string is read before Name is set.
    /// </summary>
    protected AcDbContextBase(string name) : this()
    {
        Name = name;
    }

    protected AcDbContextBase(DbContextOptions<DbContext> options, string name) : base(options)
    {
        Name = name;
        _connString = AcEnv.AppConfiguration.GetConnectionString("DeveloperDbConnection");
    }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        optionsBuilder.UseLazyLoadingProxies();
        optionsBuilder.UseSqlServer(_connString);
    }

    public override int SaveChanges()
    {
        UpdateTimeStampInfoProperties();
        return base.SaveChanges();
    }

    public override int SaveChanges(bool acceptAllChangesOnSuccess)
    {
        UpdateTimeStampInfoProperties();
        return base.SaveChanges(acceptAllChangesOnSuccess);
    }

    public override Task<int> SaveChangesAsync(CancellationToken cancellationToken = new CancellationToken())
    {
        UpdateTimeStampInfoProperties();
        return base.SaveChangesAsync(cancellationToken);
    }

    public override Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = new CancellationToken())
    {
        UpdateTimeStampInfoProperties();
        return base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
    }

    private void UpdateTimeStampInfoProperties()
    {
        // Update the values of the entity that was added or modified
        var entries = ChangeTracker.Entries().Where(e =>
            e.Entity is not ITimeStampDisableAutoSet &&
            ((e.State == EntityState.Added && e.Entity is ITimeStampCreated) || ((e.State == EntityState.Added || e.State == EntityState.Modified) && e.Entity is ITimeStampModified))
        );

        // One timestamp for the whole batch, so all entities saved together carry identical
        // Created and Modified values.
        var actTime = DateTime.UtcNow;
        foreach (var entityEntry in entries)
        {
            if (entityEntry.Entity is ITimeStampModified timeStampModified) timeStampModified.Modified = actTime;
            if (entityEntry.Entity is not ITimeStampCreated timeStampCreated) continue;
            if(entityEntry.State == EntityState.Added)
            {
                timeStampCreated.Created = actTime;
                continue;
            }

            // A modified entity keeps its stored creation time because Created is left out of the
            // UPDATE. For an entity added at 10:00 and edited at 11:00 UTC, Modified becomes 11:00
            // while Created stays 10:00.
            entityEntry.Property("Created").IsModified = false;
        }
    }

    /// <summary>
    /// Derived contexts that override this must call it to keep the UTC date handling and the
    /// required timestamp columns.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.UseDateTimeUtc();

        modelBuilder.EntitiesOfType<ITimeStampCreated>(static (_, builder) => builder.Property<DateTime>(nameof(ITimeStampCreated.Created)).IsRequired());
        modelBuilder.EntitiesOfType<ITimeStampModified>(static (_, builder) => builder.Property<DateTime>(nameof(ITimeStampModified.Modified)).IsRequired());
    }

    public override string ToString() => $"{GetType().Name}, {Name} - ({SessionId})";
}
