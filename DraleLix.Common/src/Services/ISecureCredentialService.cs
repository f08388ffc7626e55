/*
 * Saves, reads back and clears one stored email-password pair asynchronously.
 */
using System.Threading.Tasks;

namespace DraleLix.Common.Services;

public partial interface ISecureCredentialService
{
    Task SaveCredentialsAsync(string email, string password);
    Task<StoredCredentials> GetCredentialsAsync();
    Task ClearCredentialsAsync();
}
