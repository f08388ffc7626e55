namespace DraleLix.Common.Services;

/// <summary>
/// The login that ISecureCredentialService keeps for the next automatic login.
/// </summary>
public class StoredCredentials
{
    public string Email { get; set; }
    public string Password { get; set; }
}
