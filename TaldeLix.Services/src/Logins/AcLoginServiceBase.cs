/*
 * Holds the logged-in user for a login service built on a family of user, profile, company,
 * user-to-company and address types that the type parameters tie together. Derived services set
 * LoggedInUser, and login state is read from it.
 */
using TaldeLix.Interfaces.Addresses;
using TaldeLix.Interfaces.Logins;
using TaldeLix.Interfaces.Profiles;
using TaldeLix.Interfaces.ServiceProviders;
using TaldeLix.Interfaces.Users;

namespace TaldeLix.Services.Logins;

public abstract class AcLoginServiceBase<TUser, TProfile, TCompany, TUserToServiceProvider, TProfileAddress> : IAcLoginServiceBase<TUser, TProfile, TCompany, TUserToServiceProvider, TProfileAddress>
where TUser : class, IAcUser<TProfile, TCompany, TUserToServiceProvider, TProfileAddress>
where TProfile : class, IAcProfile<TProfileAddress>
where TCompany : class, IAcCompanyBase
where TUserToServiceProvider : class, IAcUserToCompanyBase
where TProfileAddress : class, IAcAddress
{
    /// <summary>
    /// Logged in exactly when LoggedInUser is non-null, so a derived class changes the state only
    /// by setting or clearing that user.
    /// </summary>
    public virtual bool IsLoggedIn => LoggedInUser != null;
    public virtual TUser? LoggedInUser { get; protected set; }
}
