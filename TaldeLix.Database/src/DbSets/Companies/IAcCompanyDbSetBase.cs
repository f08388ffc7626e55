using TaldeLix.Database.DbSets.Profiles;
using TaldeLix.Database.DbSets.Users;
using TaldeLix.Interfaces.Addresses;
using TaldeLix.Interfaces.Profiles;
using TaldeLix.Interfaces.ServiceProviders;
using TaldeLix.Interfaces.Users;
using Microsoft.EntityFrameworkCore;

namespace TaldeLix.Database.DbSets.Companies;

/// <summary>
/// Contract for a context that exposes a Companies table set.
/// </summary>
public interface IAcCompanyDbSetBase<TCompany> where TCompany : class, IAcCompanyBase
{
    DbSet<TCompany> Companies { get; set; }
}

/// <summary>
/// Companies with their profiles, addresses and user links, as updating and removing a company
/// needs them.
/// </summary>
public interface IAcCompanyDbSetBase<TCompany, TProfile, TAddress, TUserToCompany> : IAcCompanyDbSetBase<TCompany>, IAcProfileDbSetBase<TProfile, TAddress>, IAcUserToCompanyDbSetBase<TUserToCompany>
    where TCompany : class, IAcCompany<TProfile, TAddress>
    where TProfile : class, IAcProfile<TAddress>
    where TAddress : class, IAcAddress
    where TUserToCompany : class, IAcUserToCompanyBase
{
}
