/*
 * Builds DTOs from entities by reflection, handing each entity to the DTO type's constructor; the
 * sequence overload reuses the single-item one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using TaldeLix.Interfaces;
using TaldeLix.Interfaces.Entities;

namespace TaldeLix.Entities
{
    public static class AcModelDtoExtension
    {
        /// <summary>
        /// Needs a public TModelDto constructor accepting the entity, else CreateInstance throws
        /// MissingMethodException.
        /// </summary>
        public static TModelDto? ToModelDto<TModelDto, TEntity>(this TEntity entity)
            where TModelDto : class, IAcModelDtoBaseEmpty where TEntity : class, IEntity
            => Activator.CreateInstance(typeof(TModelDto), entity) as TModelDto;

        /// <summary>
        /// Select is deferred, so DTOs are built anew on each enumeration.
        /// </summary>
        public static IEnumerable<TModelDto?> ToModelDto<TModelDto, TEntity>(this IEnumerable<TEntity> entities)
            where TModelDto : class, IAcModelDtoBaseEmpty where TEntity : class, IEntity
            => entities.Select(ToModelDto<TModelDto, TEntity>);
    }
}
