using TaldeLix.Core.Consts;
using TaldeLix.Core.Interfaces;
using TaldeLix.Core.Loggers;
using TaldeLix.Core.Server.Loggers;
using TaldeLix.Core.Extensions;
using TaldeLix.Database.DbContexts;
using TaldeLix.Database.DbContexts.Users;
using TaldeLix.Database.DbSets.Users;
using TaldeLix.Interfaces.Addresses;
using TaldeLix.Interfaces.Addresses.Dtos;
using TaldeLix.Interfaces.Messages;
using TaldeLix.Interfaces.Profiles;
using TaldeLix.Interfaces.Profiles.Dtos;
using TaldeLix.Interfaces.ServiceProviders;
using TaldeLix.Interfaces.Users;
using TaldeLix.Utils.Extensions;
using TaldeLix.Core.Helpers;
using TaldeLix.Entities.Server.LogItems;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TaldeLix.Database.DbSets.Profiles;
using System.Linq;

namespace TaldeLix.Database.DataLayers.Users;

#pragma warning disable IDE1006
/// <summary>
/// Base data layer for user accounts; every call runs inside a session or transaction opened by the
/// base class, one context per call.
/// </summary>
public abstract class AcUserDalBase<TDbContext, TUser, TProfile, TUserToken, TCompany,
                                       TUserToCompany, TAddress, TEmailMessage>
    : AcDalBase<TDbContext>
    where TDbContext : AcDbContextBase, IAcUserDbContextBase<TUser, TProfile, TUserToken, TCompany, TUserToCompany, TAddress, TEmailMessage>
    where TUser : class, IAcUser<TProfile, TCompany, TUserToCompany, TAddress>
    where TProfile : class, IAcProfile<TAddress>
    where TUserToken : class, IAcUserTokenBase
    where TCompany : class, IAcCompany<TUser, TUserToCompany, TProfile>
    where TUserToCompany : class, IAcUserToCompanyBase
    where TAddress : class, IAcAddress
    where TEmailMessage : class, IAcEmailMessageBase
#pragma warning restore IDE1006
{
    #region Get

    public TUser GetUserById(Guid userId, bool onlyConfirmed)
        => Session(x => x.GetUserById<TUser>(userId, onlyConfirmed));

    public Task<TUser> GetUserByIdAsync(Guid userId, bool onlyConfirmed)
        => SessionAsync(x => x.GetUserById<TUser>(userId, onlyConfirmed));

    public TUser GetUserByEmail(string email, bool onlyConfirmed)
        => Session(x => x.GetUserByEmail<TUser>(email, onlyConfirmed));

    public Task<TUser> GetUserByEmailAsync(string email, bool onlyConfirmed)
        => SessionAsync(x => x.GetUserByEmail<TUser>(email, onlyConfirmed));


    #region UserModelDto

    public TUserModelDto GetUserModelDtoById<TUserModelDto>(Guid userId, bool onlyConfirmed)
        where TUserModelDto : class, IAcUserModelDtoMinBase
        => Session(ctx => ctx.GetUserModelDtoById<TUserModelDto, TUser>(userId, onlyConfirmed));

    public Task<TUserModelDto> GetUserModelDtoByIdAsync<TUserModelDto>(Guid userId, bool onlyConfirmed)
        where TUserModelDto : class, IAcUserModelDtoMinBase
        => SessionAsync(ctx => ctx.GetUserModelDtoById<TUserModelDto, TUser>(userId, onlyConfirmed));

    public TUserModelDto GetUserModelDtoByEmail<TUserModelDto>(string email, bool onlyConfirmed)
        where TUserModelDto : class, IAcUserModelDtoMinBase
        => Session(ctx => ctx.GetUserModelDtoByEmail<TUserModelDto, TUser>(email, onlyConfirmed));

    public Task<TUserModelDto> GetUserModelDtoByEmailAsync<TUserModelDto>(string email, bool onlyConfirmed)
        where TUserModelDto : class, IAcUserModelDtoMinBase
        => SessionAsync(ctx => ctx.GetUserModelDtoByEmail<TUserModelDto, TUser>(email, onlyConfirmed));

    public List<TUserModelDto> GetAllUserModelDto<TUserModelDto>()
        where TUserModelDto : class, IAcUserModelDtoMinBase
        => GetAllModelDto<TUserModelDto, TUser>();

    public Task<List<TUserModelDto>> GetAllUserModelDtoAsync<TUserModelDto>()
        where TUserModelDto : class, IAcUserModelDtoMinBase
        => GetAllModelDtoAsync<TUserModelDto, TUser>();

    public Task<List<TUser>> GetUsersAsync() => SessionAsync(ctx => ctx.Users.ToList());

    public virtual Task<TUser> UpdateUserAsync(TUser user) => UpdateSafeAsync(user);

    public virtual TUser UpdateUser(TUser user) => UpdateSafe(user);

    #endregion UserModelDto

    #endregion Get

    #region Add

    public Task<bool> AddUserAsync(TUser user)
    {
        // The add runs in a transaction, so a false result from AddUser is what decides the
        // outcome of the call.
        return TransactionAsync(ctx => ctx.AddUser(user));
    }

    /// <summary>
    /// Creates a new user with an associated profile asynchronously.
    /// </summary>
    /// <param name="user">The user object to be added to the database.</param>
    /// <param name="profileName">The name of the profile to associate with the user.</param>
    /// <param name="address">The address information for the user's profile.</param>
    /// <param name="firstName">The user's first name. Optional; can be null if not provided.</param>
    /// <param name="lastName">The user's last name. Optional; can be null if not provided.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains <c>true</c> if the user and profile
    /// were created successfully; otherwise, <c>false</c>.</returns>
    public Task<bool> AddUserAsync(TUser user, string profileName, TAddress address, string? firstName = null, string? lastName = null)
    {
        // The profile is built and attached inside the transaction, so it is saved together with
        // the user or not at all.
        return TransactionAsync(ctx =>
        {
            var userProfile = CreateProfile(profileName, address, firstName, lastName);

            // Any profile already on the user is replaced by the new one.
            user.Profile = userProfile;

            return ctx.AddUser(user);
        });
    }

    /// <summary>
    /// Adds a new user to the system along with a corresponding profile and address.
    /// </summary>
    /// <param name="user">The user to be added.</param>
    /// <param name="profileName">The name of the profile to associate with the user.</param>
    /// <param name="address">The address information to associate with the user's profile.</param>
    /// <param name="firstName">The user's first name. Optional; may be null if not provided.</param>
    /// <param name="lastName">The user's last name. Optional; may be null if not provided.</param>
    /// <returns>true if the user was added successfully; otherwise, false.</returns>
    public bool AddUser(TUser user, string profileName, TAddress address, string? firstName = null, string? lastName = null)
    {
        return Transaction(ctx =>
        {
            var userProfile = CreateProfile(profileName, address, firstName, lastName);

            user.Profile = userProfile;

            return ctx.AddUser(user);
        });
    }

    /// <summary>
    /// Builds a profile with a fresh Id; address must not be null, because its Id is read to set
    /// AddressId.
    /// </summary>
    private static TProfile CreateProfile(string profileName, TAddress address, string? firstName, string? lastName)
    {
        // Activator.CreateInstance needs TProfile to have a public parameterless constructor,
        // otherwise it throws at run time.
        var userProfile = Activator.CreateInstance<TProfile>();

        userProfile.Id = Guid.NewGuid();
        userProfile.Name = profileName;
        userProfile.FirstName = firstName;
        userProfile.LastName = lastName;

        // Both the navigation and the foreign key are set, so the profile points at the given
        // address whether the address is new or already stored.
        userProfile.Address = address;
        userProfile.AddressId = address.Id;

        return userProfile;
    }

    #endregion Add

    #region Remove

    public Task<bool> RemoveUserAsync(TUser user) => TransactionAsync(ctx => ctx.RemoveUser(user));

    public Task<bool> RemoveUserAsync(Guid userId) => TransactionAsync(ctx => ctx.RemoveUser(userId));

    #endregion Remove

    #region Refresh token

    public async Task<TUser?> UpdateJwtRefreshTokenAsync(string email, string refreshToken)
    {
        TUser? user = null;
        // The lambda keeps the found user in a local variable; the user is returned only when the
        // transaction reports success, otherwise null, even if a user was found.
        return await TransactionAsync(ctx => (user = ctx.UpdateJwtRefreshToken(email, refreshToken)) != null) ? user : null;
    }

    public TUser? UpdateJwtRefreshToken(string email, string refreshToken)
    {
        TUser? user = null;
        // Same pattern as the async version: null means either no matching user or a failed
        // transaction.
        return Transaction(ctx => (user = ctx.UpdateJwtRefreshToken(email, refreshToken)) != null) ? user : null;
    }

    #endregion Refresh token 

    #region Authentic

    public AcErrorCode GetUserForEmailValidation(string email, Func<TUser?, AcErrorCode, AcErrorCode> callback)
    {
        TUser? user = null;
        // Stays UnknownError when a confirmed user is found; the callback has to rely on the user
        // being non-null, not on this code, to detect success.
        var errorCodes = AcErrorCode.UnknownError;

        Transaction(ctx =>
        {
            // Only the search value is lowercased, so a stored address with capitals will not
            // match; a null email throws here.
            var lowerEmail = email.ToLower(); //Emailben vannak hiba :( szoval itt a kis-nagybetus hibat kivedjuk
            // Only users with a confirmed e-mail count; an unconfirmed match gives UnknownEmail.
            user = ctx.Users.FirstOrDefault(x => x.EmailAddress == lowerEmail && x.EmailConfirmed);
            if (user == null) { errorCodes = AcErrorCode.UnknownEmail; return false; }
            return true;
        });
        // The callback always runs, with a null user and UnknownEmail when nothing matched.
        return callback(user, errorCodes);
    }
    #endregion Authentic
}
