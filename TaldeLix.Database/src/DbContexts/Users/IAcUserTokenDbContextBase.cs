/*
 * Exposes user tokens on a context through a DbSet named UserToken, in the singular.
 */
using TaldeLix.Interfaces.Users;
using Microsoft.EntityFrameworkCore;

namespace TaldeLix.Database.DbContexts.Users;

public interface IAcUserTokenDbContextBase<TUserToken>
    where TUserToken : class, IAcUserTokenBase
{
    DbSet<TUserToken> UserToken { get; set; }
}
