/*
 * Wraps one EF Core context type in a data-access object whose query and write methods only
 * forward their callbacks to generic Session, Transaction and UpdateSafe extension methods on the
 * same object, supplying the concrete TDbContext type. The constructor either receives a context
 * or builds one through the context's parameterless constructor, and then fixes a display name
 * from the class name and the context name. CreateDbContext and CloseDbContext let callers make
 * and dispose separate context instances apart from the one held in Context.
 */
using TaldeLix.Core.Extensions;
using TaldeLix.Database.DbContexts;
using TaldeLix.Database.Extensions;
using TaldeLix.Interfaces;
using TaldeLix.Interfaces.Entities;
using TaldeLix.Utils.Extensions;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace TaldeLix.Database.DataLayers;

public abstract class AcDalBase<TDbContext> : IAcDalBase<TDbContext> where TDbContext : AcDbContextBase
{
    /// <summary>
    /// Set once in the constructor as "&lt;DAL type&gt;, &lt;context name&gt;". For example, a
    /// UserDal over a context named AppDbContext gives "UserDal, AppDbContext", and ToString
    /// returns it.
    /// </summary>
    public string Name { get; private set; }
    public bool AutoCloseSession { get; set; } = false;

    public TDbContext Context { get; private set; }
    public Mutex MutexLock { get; } = new Mutex();

    /// <summary>
    /// Activator.CreateInstance needs TDbContext to have a public parameterless constructor and
    /// throws at run time otherwise.
    /// </summary>
    protected AcDalBase() : this(Activator.CreateInstance<TDbContext>()) { }

    protected AcDalBase(TDbContext ctx)
    {
        Context = ctx;
        // A blank context name falls back to the context's type name, so Name below never ends
        // with an empty part.
        if (Context.Name.IsNullOrWhiteSpace()) Context.Name = Context.GetType().Name;
        Name = GetType().Name + ", " + Context.Name;
    }

    public TDbContext CreateDbContext()
    {
        return Activator.CreateInstance<TDbContext>();
    }

    /// <summary>
    /// Passed by ref so the caller's variable is set to null after disposal; a null context is
    /// accepted and stays null.
    /// </summary>
    public void CloseDbContext(ref TDbContext ctx)
    {
        ctx?.Dispose();
        ctx = null;
    }

    public TModelDto GetModelDtoById<TModelDto, TEntity>(Guid id) where TModelDto : class, IAcModelDtoBase where TEntity : class, IEntity
        => Session(ctx => ctx.GetModelDtoById<TModelDto, TEntity>(id));

    public Task<TModelDto> GetModelDtoByIdAsync<TModelDto, TEntity>(Guid id) where TModelDto : class, IAcModelDtoBase where TEntity : class, IEntity
        => SessionAsync(ctx => ctx.GetModelDtoById<TModelDto, TEntity>(id));

    /// <summary>
    /// ToList runs inside the callback, so the query is materialised before control leaves the
    /// session rather than when the caller enumerates the result.
    /// </summary>
    public List<TModelDto> GetAllModelDto<TModelDto, TEntity>() where TModelDto : class, IAcModelDtoBase where TEntity : class, IEntity
        => Session(ctx => ctx.GetAllModelDto<TModelDto, TEntity>().ToList());

    public Task<List<TModelDto>> GetAllModelDtoAsync<TModelDto, TEntity>() where TModelDto : class, IAcModelDtoBase where TEntity : class, IEntity
        => SessionAsync(ctx => ctx.GetAllModelDto<TModelDto, TEntity>().ToList());

    /// <summary>
    /// These wrappers only forward to extension methods of the same name with TDbContext given
    /// explicitly; the session and transaction handling itself lives in those extensions.
    /// </summary>
    public Task<TResultType> SessionAsync<TResultType>(Func<TDbContext, TResultType> callback) => this.SessionAsync<TDbContext, TResultType>(callback);
    public Task<IEnumerable<TEntity>> SessionAsync<TEntity>(Func<TDbContext, IQueryable<TEntity>> callback) where TEntity : IEntity => this.SessionAsync<TDbContext, TEntity>(callback);

    public TResultType Session<TResultType>(Func<TDbContext, TResultType> callback) => this.Session<TDbContext, TResultType>(callback);
    public IEnumerable<TEntity> Session<TEntity>(Func<TDbContext, IQueryable<TEntity>> callback) where TEntity : IEntity => this.Session<TDbContext, TEntity>(callback);

    public Task<bool> TransactionAsync(Func<TDbContext, bool> callbackTransactionBody, bool throwException = false) => this.TransactionAsync<TDbContext>(callbackTransactionBody, throwException);
    public bool Transaction(Func<TDbContext, bool> callbackTransactionBody, bool throwException = false) => this.Transaction<TDbContext>(callbackTransactionBody, throwException);

    public Task<TEntity> UpdateSafeAsync<TEntity>(TEntity entity, Func<TDbContext, TEntity, bool> callbackTransactionBody = null, bool throwException = false) where TEntity : class, IEntityGuid => this.UpdateSafeAsync<TDbContext, TEntity>(entity, callbackTransactionBody, throwException);
    public TEntity UpdateSafe<TEntity>(TEntity entity, Func<TDbContext, TEntity, bool> callbackTransactionBody = null, bool throwException = false) where TEntity : class, IEntityGuid => this.UpdateSafe<TDbContext, TEntity>(entity, callbackTransactionBody, throwException);
    public override string ToString() => Name;
}
