/*
 * Extension methods that look up, add, update and remove profile entities on a context that
 * exposes a Profiles set. Removing a profile also removes its linked address from the Addresses
 * set. The methods that change data only stage the change in EF Core change tracking and report
 * success by the entry state that results, and none of them save changes.
 */
using TaldeLix.Database.DbSets.Addresses;
using TaldeLix.Interfaces.Addresses.Dtos;
using TaldeLix.Interfaces.Profiles;
using TaldeLix.Interfaces.Profiles.Dtos;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TaldeLix.Database.DbSets.Profiles;

public static class AcProfileDbSetExtensions
{
    public static TProfile? GetProfileById<TProfile>(this IAcProfileDbSetBase<TProfile> ctx, Guid profileId)
        where TProfile : class, IAcProfileDtoBase
        => ctx.Profiles.FirstOrDefault(u => u.Id == profileId);

    public static bool AddProfile<TProfile>(this IAcProfileDbSetBase<TProfile> ctx, TProfile profile) 
        where TProfile : class, IAcProfileDtoBase
        => ctx.Profiles.Add(profile).State == EntityState.Added;

    public static bool UpdateProfile<TProfile>(this IAcProfileDbSetBase<TProfile> ctx, TProfile profile)
        where TProfile : class, IAcProfileDtoBase
        => ctx.Profiles.Update(profile).State == EntityState.Modified;

    private static bool RemoveProfile<TProfile, TAddress>(this IAcProfileDbSetBase<TProfile, TAddress> ctx, TProfile profile)
        where TProfile : class, IAcProfile<TAddress>
        where TAddress : class, IAcAddressDtoBase
    {
        // The address is looked up by the profile's AddressId and removed when it is found, so a
        // missing address does not stop the profile from being removed.
        var profileAddress = ctx.GetAddressById(profile.AddressId);

        if (profileAddress != null)
            ctx.Addresses.Remove(profileAddress);

        return ctx.Profiles.Remove(profile).State == EntityState.Deleted;
    }

    public static bool RemoveProfile<TProfile, TAddress>(this IAcProfileDbSetBase<TProfile, TAddress> ctx, Guid profileId) 
        where TProfile : class, IAcProfile<TAddress>
        where TAddress : class, IAcAddressDtoBase
    {
        var profile = ctx.GetProfileById(profileId);
        // This short-circuits to false when no profile has this id, so nothing is removed in that
        // case.
        return profile != null && ctx.RemoveProfile(profile);
    }
}
