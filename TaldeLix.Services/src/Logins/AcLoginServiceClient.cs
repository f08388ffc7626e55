/*
 * Client-side login service whose async members mostly wrap the synchronous ones through
 * TaskHelper.ToThreadPoolTask. A subclass that overrides Login, Logout or the email-only
 * Registration therefore also changes the matching async call.
 */
using TaldeLix.Core.Consts;
using TaldeLix.Core.Helpers;
using TaldeLix.Interfaces.Addresses;
using TaldeLix.Interfaces.Profiles;
using TaldeLix.Interfaces.ServiceProviders;
using TaldeLix.Interfaces.Logins;
using TaldeLix.Interfaces.Users;

namespace TaldeLix.Services.Logins;

public class AcLoginServiceClient<TUser, TProfile, TCompany, TUserToServiceProvider, TProfileAddress> :
    AcLoginServiceBase<TUser, TProfile, TCompany, TUserToServiceProvider, TProfileAddress>,
    IAcLoginServiceClient<TUser, TProfile, TCompany, TUserToServiceProvider, TProfileAddress>
    where TUser : class, IAcUser<TProfile, TCompany, TUserToServiceProvider, TProfileAddress>
    where TProfile : class, IAcProfile<TProfileAddress>
    where TCompany : class, IAcCompanyBase
    where TUserToServiceProvider : class, IAcUserToCompanyBase
    where TProfileAddress : class, IAcAddress
{
    #region Login

    public virtual TUser Login(string email, string password, out string accessToken) => 
        throw new NotImplementedException();

    /// <summary>
    /// The access token that Login returns through its out parameter is discarded, so callers that
    /// need it must use the synchronous overload.
    /// </summary>
    public virtual Task<TUser> LoginAsync(string email, string password) => 
        TaskHelper.ToThreadPoolTask(() => Login(email, password, out _));

    public virtual bool Logout() =>
        throw new NotImplementedException();

    public virtual Task<bool> LogoutAsync() => TaskHelper.ToThreadPoolTask(Logout);

    #endregion

    #region Registration

    public virtual AcErrorCode Registration(string email, string password, string? phoneNumber = null, Guid? referralId = null) =>
        throw new NotImplementedException();

    public virtual AcErrorCode Registration(Guid userId, string email, string password, string? phoneNumber = null, Guid? referralId = null) =>
        throw new NotImplementedException();

    public virtual Task<AcErrorCode> RegistrationAsync(string email, string password, string? phoneNumber = null, Guid? referralId = null) => TaskHelper.ToThreadPoolTask(() => Registration(email, password, phoneNumber, referralId));
    /// <summary>
    /// This overload does not delegate to the Guid-based Registration, so overriding that method
    /// leaves this one unchanged.
    /// </summary>
    public virtual Task<AcErrorCode> RegistrationAsync(Guid userId, string email, string password, string? phoneNumber = null, Guid? referralId = null) => throw new NotImplementedException();

    #endregion

    #region ChangePassword

    public virtual AcErrorCode ChangePassword(Guid userId, string oldPassword, string newPassword) =>
        throw new NotImplementedException();

    /// <summary>
    /// Unlike most async members, ChangePasswordAsync does not wrap ChangePassword, so it has to be
    /// overridden separately.
    /// </summary>
    public virtual Task<AcErrorCode> ChangePasswordAsync(Guid userId, string oldPassword, string newPassword) =>
        throw new NotImplementedException();

    #endregion

    #region ForgotPassword

    /// <summary>
    /// ForgotPassword and ForgotPasswordAsync are not virtual, so a subclass cannot override them.
    /// </summary>
    public AcErrorCode ForgotPassword(string email, string newPassword) =>
        throw new NotImplementedException();

    /// <summary>
    /// Because this method is async, its exception is stored in the returned task and surfaces when
    /// the task is awaited, not at the call.
    /// </summary>
    public async Task<AcErrorCode> ForgotPasswordAsync(string email, string newPassword) =>
        throw new NotImplementedException();

    #endregion
}
