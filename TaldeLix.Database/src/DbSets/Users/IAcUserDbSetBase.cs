using TaldeLix.Core.Extensions;
using TaldeLix.Core.Helpers;
using TaldeLix.Database.DbSets.Profiles;
using TaldeLix.Interfaces.Addresses.Dtos;
using TaldeLix.Interfaces.Profiles;
using TaldeLix.Interfaces.ServiceProviders;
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

/// <summary>
/// Users with their profiles and addresses; removing a user removes its profile through this set.
/// </summary>
public interface IAcUserDbSetBase<TUser, TProfile, TAddress> : IAcUserDbSetBase<TUser>, IAcProfileDbSetBase<TProfile, TAddress>
    where TUser : class, IAcUser<TProfile, TAddress>
    where TProfile : class, IAcProfile<TAddress>
    where TAddress : class, IAcAddressDtoBase
{
}

/// <summary>
/// Users that also belong to companies.
/// </summary>
public interface IAcUserDbSetBase<TUser, TProfile, TCompany, TUserToCompany, TAddress> : IAcUserDbSetBase<TUser, TProfile, TAddress>
    where TUser : class, IAcUser<TProfile, TCompany, TUserToCompany, TAddress>
    where TProfile : class, IAcProfile<TAddress>
    where TCompany : class, IAcCompanyBase
    where TUserToCompany : class, IAcUserToCompanyBase
    where TAddress : class, IAcAddressDtoBase
{
}
