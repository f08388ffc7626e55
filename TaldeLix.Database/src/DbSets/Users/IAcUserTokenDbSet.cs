/*
 * Exposes user tokens as a DbSet named UserTokens, plural, unlike the context interface's
 * UserToken.
 */
using TaldeLix.Interfaces.Users;
using Microsoft.EntityFrameworkCore;

namespace TaldeLix.Database.DbSets.Users;

public interface IAcUserTokenDbSet<TUserToken> where TUserToken : class, IAcUserTokenBase
{
    DbSet<TUserToken> UserTokens { get; set; }
}
