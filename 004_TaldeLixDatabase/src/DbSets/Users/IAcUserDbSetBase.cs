using TaldeLix.Core.Extensions;
using TaldeLix.Core.Helpers;
using TaldeLix.Interfaces.Users;
using Microsoft.EntityFrameworkCore;

namespace TaldeLix.Database.DbSets.Users;

/// <summary>
/// Contract for a context with Users; the e-mail lookups query this set.
/// </summary>
public interface IAcUserDbSetBase<TUser> where TUser : class, IAcUserBase
{
    DbSet<TUser> Users { get; set; }
}
