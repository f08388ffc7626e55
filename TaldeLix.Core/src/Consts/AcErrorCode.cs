namespace TaldeLix.Core.Consts;

/// <summary>
/// Result codes of the login and user operations.
/// </summary>
public enum AcErrorCode
{
    NotSet = 0,
    UnknownError = 1,
    UnknownEmail = 2,
}
