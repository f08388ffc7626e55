/*
 * Declares the typed contract that AcDalBase implements, layered on the non-generic IAcDalBase so
 * that a pool can hold data layers of different context types side by side. It groups DTO lookups
 * by id or for a whole entity set, session callbacks that return either a value or a query,
 * transaction callbacks that report a bool, and UpdateSafe for Guid-keyed entities, each in a
 * synchronous and a Task-returning form.
 */
using TaldeLix.Database.DbContexts;
using TaldeLix.Interfaces;
using TaldeLix.Interfaces.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TaldeLix.Database.DataLayers;

public partial interface IAcDalBase<TDbContext> : IAcDalBase where TDbContext : AcDbContextBase
{
    TModelDto GetModelDtoById<TModelDto, TEntity>(Guid id) where TModelDto : class, IAcModelDtoBase where TEntity : class, IEntity;
    Task<TModelDto> GetModelDtoByIdAsync<TModelDto, TEntity>(Guid id) where TModelDto : class, IAcModelDtoBase where TEntity : class, IEntity;

    List<TModelDto> GetAllModelDto<TModelDto, TEntity>() where TModelDto : class, IAcModelDtoBase where TEntity : class, IEntity;
    Task<List<TModelDto>> GetAllModelDtoAsync<TModelDto, TEntity>() where TModelDto : class, IAcModelDtoBase where TEntity : class, IEntity;

    Task<TResultType> SessionAsync<TResultType>(Func<TDbContext, TResultType> callback);
    Task<IEnumerable<TEntity>> SessionAsync<TEntity>(Func<TDbContext, IQueryable<TEntity>> callback) where TEntity : IEntity;

    TResultType Session<TResultType>(Func<TDbContext, TResultType> callback);
    IEnumerable<TEntity> Session<TEntity>(Func<TDbContext, IQueryable<TEntity>> callback) where TEntity : IEntity;

    Task<bool> TransactionAsync(Func<TDbContext, bool> callbackTransactionBody, bool throwException = false);
    bool Transaction(Func<TDbContext, bool> callbackTransactionBody, bool throwException = false);

    /// <summary>
    /// The callback defaults to null, so it is optional, and the entity type must implement
    /// IEntityGuid.
    /// </summary>
    Task<TEntity> UpdateSafeAsync<TEntity>(TEntity entity, Func<TDbContext, TEntity, bool> callbackTransactionBody = null, bool throwException = false) where TEntity : class, IEntityGuid;
    TEntity UpdateSafe<TEntity>(TEntity entity, Func<TDbContext, TEntity, bool> callbackTransactionBody = null, bool throwException = false) where TEntity : class, IEntityGuid;
}
