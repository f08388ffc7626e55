/*
 * Context extensions that read entities of type TEntity and map them to model DTOs through
 * ToModelDto.
 */
using TaldeLix.Database.DbContexts;
using TaldeLix.Entities;
using TaldeLix.Interfaces;
using TaldeLix.Interfaces.Entities;

namespace TaldeLix.Database.Extensions;

public static class AcDbModelDtoExtension
{
    /// <summary>
    /// Find checks tracked entities before querying; an unknown id gives null instead of a DTO.
    /// </summary>
    public static TModelDto? GetModelDtoById<TModelDto, TEntity>(this AcDbContextBase ctx, Guid id)
        where TModelDto : class, IAcModelDtoBase
        where TEntity : class, IEntity
        => ctx.Set<TEntity>().Find(id)?.ToModelDto<TModelDto, TEntity>();

    public static IEnumerable<TModelDto> GetAllModelDto<TModelDto, TEntity>(this AcDbContextBase ctx) 
        where TModelDto : class, IAcModelDtoBase
        where TEntity : class, IEntity
        => ctx.Set<TEntity>().ToModelDto<TModelDto, TEntity>();
}
