using TaldeLix.Interfaces.Addresses.Dtos;
using TaldeLix.Interfaces.Entities;
using TaldeLix.Interfaces.Profiles;
using TaldeLix.Interfaces.ServiceProviders;
using TaldeLix.Interfaces.TimeStampInfo;
using TaldeLix.Interfaces.Users.Dtos;

namespace TaldeLix.Interfaces.Users;

/// <summary>
/// A user account: the e-mail it signs in with, the password hash, the refresh token and whether
/// the e-mail is confirmed.
/// </summary>
public interface IAcUserBase : IAcUserDtoBase, ITimeStampInfo
{
    string EmailAddress { get; set; }
    string Password { get; set; }
    string? RefreshToken { get; set; }
    bool EmailConfirmed { get; set; }
}

/// <summary>
/// A user with a profile that owns an address.
/// </summary>
public interface IAcUser<TProfile, TAddress> : IAcUserBase, IAcProfileRelation<TProfile>
    where TProfile : class, IAcProfile<TAddress>
    where TAddress : class, IAcAddressDtoBase
{
}

/// <summary>
/// A user with a profile and the companies (service providers) it belongs to, both as companies
/// and as link rows.
/// </summary>
public interface IAcUser<TProfile, TCompany, TUserToCompany, TAddress> : IAcUser<TProfile, TAddress>, IAcCompanyRelation<TCompany, TUserToCompany>
    where TProfile : class, IAcProfile<TAddress>
    where TCompany : class, IAcCompanyBase
    where TUserToCompany : class, IAcUserToCompanyBase
    where TAddress : class, IAcAddressDtoBase
{
}

/// <summary>
/// The smallest transfer object built from a user.
/// </summary>
public interface IAcUserModelDtoMinBase : IAcModelDtoBase { }

/// <summary>
/// Link row between a user and a company (service provider), with the user's permissions there.
/// </summary>
public interface IAcUserToCompanyBase : IEntityGuid, ITimeStampInfo
{
    Guid UserId { get; set; }
    Guid ServiceProviderId { get; set; }
    int Permissions { get; set; }
}

/// <summary>
/// Link row typed by the user and company entities it joins.
/// </summary>
public interface IAcUserToCompany<TUser, TCompany> : IAcUserToCompanyBase
    where TUser : class, IAcUserBase
    where TCompany : class, IAcCompanyBase
{
}

/// <summary>
/// Activation or verification token of a user, keyed by an int Id.
/// </summary>
public interface IAcUserTokenBase : IEntityInt, ITimeStampInfo { }
