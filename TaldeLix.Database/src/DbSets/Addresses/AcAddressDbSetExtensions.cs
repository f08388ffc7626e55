/*
 * Generic helpers that read, update and remove addresses through any context exposing an Addresses
 * set. Writes only change the tracker state and reach the database on the next SaveChanges.
 */
using System;
using System.Linq;
using TaldeLix.Interfaces.Addresses.Dtos;
using Microsoft.EntityFrameworkCore;

namespace TaldeLix.Database.DbSets.Addresses;

public static class AcAddressDbSetExtensions   
{
    #region Get
    public static IQueryable<TAddress> GetAddresses<TAddress>(this IAcAddressDbSetBase<TAddress> ctx) where TAddress : class, IAcAddressDtoBase
    {
        return ctx.Addresses;
    }

    public static TAddress? GetAddressById<TAddress>(this IAcAddressDbSetBase<TAddress> ctx, Guid addressId) where TAddress : class, IAcAddressDtoBase
    {
        return ctx.GetAddresses().FirstOrDefault(x => x.Id == addressId);
    }
    #endregion

    #region Update
    /// <summary>
    /// Returns true when the entity is now tracked as Modified. An entity the tracker already holds
    /// as Added keeps that state, so the result is false.
    /// </summary>
    public static bool UpdateAddress<TAddress>(this IAcAddressDbSetBase<TAddress> ctx, TAddress address) where TAddress : class, IAcAddressDtoBase
        => ctx.Addresses.Update(address).State == EntityState.Modified;

    #endregion

    #region Remove
    public static bool RemoveAddress<TAddress>(this IAcAddressDbSetBase<TAddress> ctx, TAddress address) where TAddress : class, IAcAddressDtoBase
        => ctx.Addresses.Remove(address).State == EntityState.Deleted;

    public static bool RemoveAddress<TAddress>(this IAcAddressDbSetBase<TAddress> ctx, Guid addressId) where TAddress : class, IAcAddressDtoBase
    {
        var address = ctx.GetAddressById(addressId);
        // An unknown id returns false without touching the tracker.
        return address != null && ctx.RemoveAddress(address);
    }
    #endregion
}
