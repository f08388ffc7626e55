namespace TaldeLix.Interfaces.Server.Logins;

/// <summary>
/// The server-side model of a signed-in user and its access token.
/// </summary>
public interface IAcLoggedInModelBase<TUser, TUserToken, TProfile, TCompany, TUserToServiceProvider, TProfileAddress> { }

/// <summary>
/// A login result sent back to the caller.
/// </summary>
public interface IAcLoginDtoBase { }
