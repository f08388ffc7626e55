using DraleLix.Common.Services;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;

namespace SyvaTra.Web.Services;

/// <summary>
/// Keeps the signed-in user's credentials in the browser's local storage, encrypted with the
/// host's data protection keys, so a returning user is logged in again.
/// </summary>
public class SecureCredentialService(ProtectedLocalStorage storage) : ISecureCredentialService
{
    private const string Key = "SyvaTra.Credentials";

    public async Task SaveCredentialsAsync(string email, string password) =>
        await storage.SetAsync(Key, new StoredCredentials { Email = email, Password = password });

    public async Task<StoredCredentials> GetCredentialsAsync()
    {
        try
        {
            var result = await storage.GetAsync<StoredCredentials>(Key);
            return result.Success ? result.Value! : null!;
        }
        catch (System.Security.Cryptography.CryptographicException)
        {
            // Stored with keys this host no longer has: treat as nothing stored.
            return null!;
        }
    }

    public async Task ClearCredentialsAsync() => await storage.DeleteAsync(Key);
}
