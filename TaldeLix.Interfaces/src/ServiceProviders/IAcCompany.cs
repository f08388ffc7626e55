using TaldeLix.Interfaces.Addresses.Dtos;
using TaldeLix.Interfaces.Entities;
using TaldeLix.Interfaces.Profiles;
using TaldeLix.Interfaces.Profiles.Dtos;
using TaldeLix.Interfaces.Users;

namespace TaldeLix.Interfaces.ServiceProviders;

/// <summary>
/// A company (service provider) with a name and an optional owner user.
/// </summary>
public interface IAcCompanyBase : IEntityGuid
{
    string Name { get; set; }
    Guid? OwnerId { get; set; }
}

/// <summary>
/// A company with a profile that owns an address; users are linked to it by id.
/// </summary>
public interface IAcCompany<TProfile, TAddress> : IAcCompanyBase, IAcProfileRelation<TProfile>
    where TProfile : class, IAcProfile<TAddress>
    where TAddress : class, IAcAddressDtoBase
{
    void SetProfile(TProfile profile);

    /// <summary>
    /// Links the user to the company with the given permissions.
    /// </summary>
    void AddUser(Guid userId, int permissions);

    bool HasUser(Guid userId);
}

/// <summary>
/// A company with a profile and its users, both as users and as link rows.
/// </summary>
public interface IAcCompany<TUser, TUserToCompany, TProfile> : IAcCompanyBase, IAcProfileRelation<TProfile>
    where TUser : class, IAcUserBase
    where TUserToCompany : class, IAcUserToCompanyBase
    where TProfile : class, IAcProfileDtoBase
{
    List<TUser> Users { get; set; }
    List<TUserToCompany> UserToServiceProviders { get; set; }
}

/// <summary>
/// An entity that belongs to companies (service providers), both as companies and as link rows.
/// </summary>
public interface IAcCompanyRelation<TCompany, TUserToCompany>
    where TCompany : class, IAcCompanyBase
    where TUserToCompany : class, IAcUserToCompanyBase
{
    List<TCompany> ServiceProviders { get; set; }
    List<TUserToCompany> UserToServiceProviders { get; set; }
}
