/*
 * A DbSet subclass over IEntity types that also implements IAcDbTableBase; its EntityType override
 * always returns null.
 */
using TaldeLix.Interfaces.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace TaldeLix.Database.DbSets;

public class AcDbTableBase<TEntity> : DbSet<TEntity>, IAcDbTableBase
    where TEntity : class, IEntity
{
    public override IEntityType? EntityType { get; } = null;
}
