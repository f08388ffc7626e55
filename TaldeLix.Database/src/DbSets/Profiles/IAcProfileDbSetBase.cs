using TaldeLix.Database.DbSets.Addresses;
using TaldeLix.Interfaces.Addresses.Dtos;
using TaldeLix.Interfaces.Profiles;
using TaldeLix.Interfaces.Profiles.Dtos;
using Microsoft.EntityFrameworkCore;

namespace TaldeLix.Database.DbSets.Profiles;

/// <summary>
/// Contract for a context that exposes a Profiles table set.
/// </summary>
public interface IAcProfileDbSetBase<TProfile> where TProfile : class, IAcProfileDtoBase
{
    DbSet<TProfile> Profiles { get; set; }
}

/// <summary>
/// Profiles with their addresses; removing a profile removes its address through this set.
/// </summary>
public interface IAcProfileDbSetBase<TProfile, TAddress> : IAcProfileDbSetBase<TProfile>, IAcAddressDbSetBase<TAddress>
    where TProfile : class, IAcProfile<TAddress>
    where TAddress : class, IAcAddressDtoBase
{
}
