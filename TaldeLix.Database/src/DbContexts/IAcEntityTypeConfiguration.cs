using Microsoft.EntityFrameworkCore;

namespace TaldeLix.Database.DbContexts;

/// <summary>
/// An entity mapping that the contexts apply with Configure(modelBuilder.Entity&lt;TEntity&gt;()).
/// </summary>
public interface IAcEntityTypeConfiguration<TEntity> : IEntityTypeConfiguration<TEntity> where TEntity : class
{
}
