/*
 * Extension methods over a user set that look up, authenticate, add, update and remove users and
 * set their refresh token. Every email lookup goes through GetQueryableUserByEmail, which
 * lowercases the input and returns null for a blank one, so callers chain with ?. and pass that
 * null on. Write methods only stage changes in the tracked Users set and report the resulting
 * entity state; none of them saves, so the caller must persist changes afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaldeLix.Core.Server.Loggers;
using TaldeLix.Database.DbSets.Profiles;
using TaldeLix.Entities;
using TaldeLix.Interfaces.Addresses.Dtos;
using TaldeLix.Interfaces.Profiles;
using TaldeLix.Interfaces.Users;
using Microsoft.EntityFrameworkCore;

namespace TaldeLix.Database.DbSets.Users;

public static class AcUserDbSetExtensions
{
    #region User - AuthenticateUser
    /// <summary>
    /// Returns null when either argument is blank, when no user has the lowercased email (and is
    /// confirmed, if onlyConfirmed), or when the stored Password differs from passwordHash, which
    /// is compared for plain equality, so it must already be hashed the same way; SingleOrDefault
    /// throws if several rows match.
    /// </summary>
    public static TUser? AuthenticateUser<TUser>(this IAcUserDbSetBase<TUser> ctx, string email, string passwordHash, bool onlyConfirmed)
        where TUser : class, IAcUserBase
    {
        if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(passwordHash)) return null;

        var q = ctx.GetQueryableUserByEmail(email, onlyConfirmed);
        return q?.SingleOrDefault(u => u.Password == passwordHash);
    }
    #endregion

    #region User - GetUser
    /// <summary>
    /// With onlyConfirmed false, EmailConfirmed is ignored; with true, an unconfirmed user with the
    /// right Id yields null.
    /// </summary>
    public static TUser? GetUserById<TUser>(this IAcUserDbSetBase<TUser> ctx, Guid userId, bool onlyConfirmed)
        where TUser : class, IAcUserBase =>
        ctx.Users.FirstOrDefault(u => u.Id == userId && (!onlyConfirmed || u.EmailConfirmed));

    /// <summary>
    /// ToModelDto runs only on a found user, so a missing or filtered-out user gives a null DTO.
    /// </summary>
    public static TUserModelDto? GetUserModelDtoById<TUserModelDto, TUser>(this IAcUserDbSetBase<TUser> ctx, Guid userId, bool onlyConfirmed)
        where TUserModelDto : class, IAcUserModelDtoMinBase
        where TUser : class, IAcUserBase =>
        ctx.GetUserById(userId, onlyConfirmed)?.ToModelDto<TUserModelDto, TUser>();

    public static TUser? GetUserByEmail<TUser>(this IAcUserDbSetBase<TUser> ctx, string email, bool onlyConfirmed)
        where TUser : class, IAcUserBase =>
        ctx.GetQueryableUserByEmail(email, onlyConfirmed)?.FirstOrDefault();

    public static TUserModelDto? GetUserModelDtoByEmail<TUserModelDto, TUser>(this IAcUserDbSetBase<TUser> ctx, string email, bool onlyConfirmed)
        where TUserModelDto : class, IAcUserModelDtoMinBase
        where TUser : class, IAcUserBase =>
        ctx.GetUserByEmail(email, onlyConfirmed)?.ToModelDto<TUserModelDto, TUser>();
    #endregion

    #region User - Queryable
    /// <summary>
    /// Unlike the email version, this always returns a deferred query, which is empty when nothing
    /// matches.
    /// </summary>
    public static IQueryable<TUser> GetQueryableUsersById<TUser>(this IAcUserDbSetBase<TUser> ctx, Guid userId, bool onlyConfirmed)
        where TUser : class, IAcUserBase =>
        ctx.Users.Where(u => u.Id == userId && (!onlyConfirmed || u.EmailConfirmed));

    /// <summary>
    /// Egyetlen user-t adunk vissza, mert az email unique!
    /// </summary>
    public static IQueryable<TUser>? GetQueryableUserByEmail<TUser>(this IAcUserDbSetBase<TUser> ctx, string? email, bool onlyConfirmed)
        where TUser : class, IAcUserBase
    {
        GlobalLogger.Info($"GetUserByEmail: {email}", null, nameof(GetQueryableUserByEmail));
        // The log entry is written before this check, so blank and null emails are logged too.
        if (string.IsNullOrWhiteSpace(email)) return null;

        var emailLower = email.ToLower();
        return ctx.Users.Where(u => u.EmailAddress == emailLower && (!onlyConfirmed || u.EmailConfirmed));
    }
    #endregion

    #region User - Update
    public static bool AddUser<TUser>(this IAcUserDbSetBase<TUser> ctx, TUser user)
        where TUser : class, IAcUserBase
    {
        // The lowercased value is only logged; the entity is added with its EmailAddress as given.
        var emailCapital = user.EmailAddress.ToLower();
        GlobalLogger.Info($"AddUser: {emailCapital}", null, nameof(AddUser));
        // Add only starts tracking the entity, so true means it is staged as Added.
        return ctx.Users.Add(user).State == EntityState.Added;
    }

    public static bool UpdateUser<TUser>(this IAcUserDbSetBase<TUser> ctx, TUser user)
        where TUser : class, IAcUserBase =>
        ctx.Users.Update(user).State == EntityState.Modified;

    public static bool RemoveUser<TUser, TProfile, TAddress>(this IAcUserDbSetBase<TUser, TProfile, TAddress> ctx, TUser user)
        where TUser : class, IAcUser<TProfile, TAddress>
        where TProfile : class, IAcProfile<TAddress>
        where TAddress : class, IAcAddressDtoBase
    {
        // The profile is staged for removal first, in the same context, so a later save deletes
        // both profile and user.
        ctx.RemoveProfile(user.ProfileId);

        return ctx.Users.Remove(user).State == EntityState.Deleted;
    }

    public static bool RemoveUser<TUser, TProfile, TAddress>(this IAcUserDbSetBase<TUser, TProfile, TAddress> ctx, Guid userId)
        where TUser : class, IAcUser<TProfile, TAddress>
        where TProfile : class, IAcProfile<TAddress>
        where TAddress : class, IAcAddressDtoBase
    {
        // onlyConfirmed is false so unconfirmed users can be removed too; an unknown id returns
        // false before any profile is touched.
        var user = ctx.GetUserById(userId, false);
        return user != null && ctx.RemoveUser(user);
    }
    #endregion

    #region User - Username
    public static bool UpdateJwtRefreshToken<TUser>(this IAcUserDbSetBase<TUser> ctx, TUser user, string refreshToken)
        where TUser : class, IAcUserBase
    {
        // A blank token returns false and leaves the user untouched; otherwise the whole entity is
        // marked modified.
        if (string.IsNullOrWhiteSpace(refreshToken)) return false;

        user.RefreshToken = refreshToken;
        ctx.Users.Update(user);
        return true;
    }

    public static TUser? UpdateJwtRefreshToken<TUser>(this IAcUserDbSetBase<TUser> ctx, string email, string refreshToken)
        where TUser : class, IAcUserBase
    {
        GlobalLogger.Info("UserDal Update refresh token", null, nameof(UpdateJwtRefreshToken));
        if (string.IsNullOrWhiteSpace(refreshToken)) return null;

        // Only confirmed users get the new token; the updated user is returned, or null for a
        // blank token or no match.
        var user = ctx.GetUserByEmail(email, true);

        if (user == null) return null;

        user.RefreshToken = refreshToken;
        ctx.Users.Update(user);

        return user;
    }
    #endregion
}
