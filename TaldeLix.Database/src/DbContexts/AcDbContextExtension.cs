/*
 * Adds helpers for EF Core contexts and model builders. The DbContext helpers read an entity's
 * entry: its primary-key values, the properties whose current value differs from the original, and
 * a reset that copies the originals back. The ModelBuilder helpers walk the entity types already
 * in the model and apply a value converter, UTC reading of DateTime, or a caller-supplied
 * configuration to the types that match, so they only affect types registered before they are
 * called.
 */
using TaldeLix.Interfaces.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace TaldeLix.Database.DbContexts
{
    public static class AcDbContextExtension
    {
        public static IEntityType GetEntityType<TEntity>(this DbContext ctx)
        {
            // FindEntityType returns null when TEntity is not part of the model, and that null is
            // passed straight back to the caller.
            var entityType = ctx.Model.FindEntityType(typeof(TEntity));
            return entityType;
        }

        public static IDictionary<string, object> GetKeysValue<TEntity>(this DbContext ctx, TEntity entity) where TEntity : class, IEntity
        {
            if (ctx == null) throw new ArgumentNullException(nameof(ctx));
            if (entity == null) throw new ArgumentNullException(nameof(entity));

            var entry = ctx.Entry(entity);
            var key = entry.Metadata.FindPrimaryKey();

            // Produces one entry per key property, so a composite key gives several entries; the
            // values are read from the CLR object through reflection rather than from the change
            // tracker.
            var values = key.Properties.ToDictionary(x => x.Name, x => x.PropertyInfo.GetValue(entity));
            return values;
        }

        /// <summary>
        /// Because this is an iterator, the null checks and comparisons run only when the result is
        /// enumerated. A property counts as modified when object.Equals of its original and current
        /// values is false, whatever the entry state says. For example, an original Name of "A" and
        /// a current Name of "B" yields Name.
        /// </summary>
        public static IEnumerable<IProperty> GetModifiedProperties(this DbContext ctx, object entity)
        {
            if (ctx == null) throw new ArgumentNullException(nameof(ctx));
            if (entity == null) throw new ArgumentNullException(nameof(entity));

            var entry = ctx.Entry(entity);
            var original = entry.OriginalValues;
            var current = entry.CurrentValues;

            foreach (var prop in original.Properties)
            {
                if (!object.Equals(original[prop.Name], current[prop.Name]))
                {
                    yield return prop;
                }
            }
        }

        public static void ResetValues(this DbContext ctx, object entity)
        {
            if (ctx == null) throw new ArgumentNullException(nameof(ctx));
            if (entity == null) throw new ArgumentNullException(nameof(entity));

            var entry = ctx.Entry(entity);
            var original = entry.OriginalValues;
            var current = entry.CurrentValues;

            foreach (var prop in original.Properties)
            {
                current[prop.Name] = original[prop.Name];
            }

            // Marking the entry Unchanged after copying the values back means a later SaveChanges
            // writes nothing for this entity.
            entry.State = EntityState.Unchanged;
        }

        public static ModelBuilder UseValueConverterForType<T>(this ModelBuilder modelBuilder, ValueConverter converter)
        {
            return UseValueConverterForType(modelBuilder, typeof(T), converter);
        }

        /// <summary>
        /// Matching is by exact CLR type, so a converter registered for int does not reach int?
        /// properties or derived types.
        /// </summary>
        public static ModelBuilder UseValueConverterForType(this ModelBuilder modelBuilder, Type type, ValueConverter converter)
        {
            // use the ModelBuilder.Model to enumerate all of the application's IEntityType
            foreach (var entity in modelBuilder.Model.GetEntityTypes())
            {
                // get the declared PropertyInfo[] for this IEntityType so that we can test
                // each PropertyInfo's PropertyType
                foreach (var prop in entity.ClrType.GetProperties())
                {
                    // if the PropertyInfo is of the desired type on the desired entity then
                    // we can use the EntityTypeBuilder to define a specific property converter
                    // for the Database Provider
                    if (prop.PropertyType == type) modelBuilder.Entity(entity.Name).Property(prop.Name).HasConversion(converter);
                }
            }

            // return the ModelBuilder, this allows these type of calls to be chained and is just
            // good practice
            return modelBuilder;
        }

        public static void UseDateTimeUtc(this ModelBuilder modelBuilder)
        {
            // Values are written as given. On reading, the stored value is only labelled
            // DateTimeKind.Utc and not shifted, so this relies on the database already holding
            // UTC.
            var dateTimeConverter = new ValueConverter<DateTime, DateTime>(
                                                                           v => v,
                                                                           v => DateTime.SpecifyKind(v, DateTimeKind.Utc));

            foreach (var entityType in modelBuilder.Model.GetEntityTypes())
            {
                foreach (var property in entityType.GetProperties())
                {
                    if (property.ClrType == typeof(DateTime) || property.ClrType == typeof(DateTime?))
                        property.SetValueConverter(dateTimeConverter);
                }
            }
        }

        public static ModelBuilder EntitiesOfType<T>(this ModelBuilder modelBuilder, Action<IMutableEntityType, EntityTypeBuilder> entityTypeBuilder) where T : class => EntitiesOfType(modelBuilder, typeof(T), entityTypeBuilder);
        /// <summary>
        /// IsAssignableFrom also matches entity types that derive from or implement the given type,
        /// and the callback receives both the metadata and the builder for each match.
        /// </summary>
        public static ModelBuilder EntitiesOfType(this ModelBuilder modelBuilder, Type type, Action<IMutableEntityType, EntityTypeBuilder> entityTypeBuilder)
        {
            foreach (var entityType in modelBuilder.Model.GetEntityTypes())
                if (type.IsAssignableFrom(entityType.ClrType)) entityTypeBuilder(entityType, modelBuilder.Entity(entityType.ClrType));

            return modelBuilder;
        }
    }
}
