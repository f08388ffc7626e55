/*
 * Holds one session's server-side login state. AddLoggedInUser stores the user and token,
 * IsLoggedIn is derived only from whether a user is set, and Logout clears the token, the user and
 * the error code together.
 */
using TaldeLix.Core.Consts;
using TaldeLix.Interfaces.Addresses;
using TaldeLix.Interfaces.Profiles;
using TaldeLix.Interfaces.ServiceProviders;
using TaldeLix.Interfaces.Server.Logins;
using TaldeLix.Interfaces.Users;

namespace TaldeLix.Models.Server.Logins;

public class AcLoggedInModelServer<TUser, TUserToken, TProfile, TCompany, TUserToServiceProvider, TProfileAddress> : 
    IAcLoggedInModelBase<TUser, TUserToken, TProfile, TCompany, TUserToServiceProvider, TProfileAddress>, IAcLoginDtoBase
    where TUser : class, IAcUser<TProfile, TCompany, TUserToServiceProvider, TProfileAddress>
    where TUserToken : class, IAcUserTokenBase
    where TProfile : class, IAcProfile<TProfileAddress>
    where TCompany : class, IAcCompanyBase
    where TUserToServiceProvider : class, IAcUserToCompanyBase
    where TProfileAddress : class, IAcAddress
{
    /// <summary>
    /// Checks only the user, so a non-empty token with a null user still reads as logged out.
    /// </summary>
    public bool IsLoggedIn => LoggedInUser != null;
    public TUser? LoggedInUser { get; private set; }
    public string AccessToken { get; private set; }

    /// <summary>
    /// Publicly settable, unlike the user and token. AddLoggedInUser leaves it unchanged.
    /// </summary>
    public AcErrorCode LoginErrorCode { get; set; }

    public void AddLoggedInUser(TUser user, string accessToken)
    {
        LoggedInUser = user;
        AccessToken = accessToken;
    }

    public void Logout()
    {
        AccessToken = string.Empty;
        LoggedInUser = null;
        // Resetting to NotSet keeps an error recorded before logout from carrying into the next
        // login.
        LoginErrorCode = AcErrorCode.NotSet;
    }
}
