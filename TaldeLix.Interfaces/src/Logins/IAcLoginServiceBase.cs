namespace TaldeLix.Interfaces.Logins;

/// <summary>
/// Login service of a user with profile, company, user-to-company link and profile address types.
/// </summary>
public interface IAcLoginServiceBase<TUser, TProfile, TCompany, TUserToServiceProvider, TProfileAddress> { }

/// <summary>
/// The client-side login service.
/// </summary>
public interface IAcLoginServiceClient<TUser, TProfile, TCompany, TUserToServiceProvider, TProfileAddress> :
    IAcLoginServiceBase<TUser, TProfile, TCompany, TUserToServiceProvider, TProfileAddress> { }
