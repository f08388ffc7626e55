/*
 * Holds the session of the logged-in customer on the client. Login goes through the LoginFunc
 * delegate, roles come from GetRolesFunc, and credentials are stored through an optional
 * credential service; every credential method does nothing when no service was passed in.
 * LoginFunc must be set before LoginAsync or TryAutoLoginAsync can succeed. The role flags read
 * CustomerRoles, which is filled only after a successful login or a call to SetCustomerRoles.
 */
using TaldeLix.Interfaces.Entities;
using DraleLix.Common.Entities;
using DraleLix.Common.Interfaces;
using DraleLix.Common.Services;
using Mango.Nop.Core.Dtos;
using Mango.Nop.Core.Models;
using Nop.Core.Domain.Customers;

namespace DraleLix.Common.Models;

public class LoggedInModel
{
    private readonly ISecureCredentialService? _secureCredentialService;

    public bool IsLoggedIn => CustomerDto != null;
    /// <summary>
    /// Role names are lowercased before comparing, so the flags ignore case and stay false until
    /// roles are loaded.
    /// </summary>
    public bool IsRevisor => IsLoggedIn && CustomerRoles.Any(x => x.SystemName.ToLowerInvariant() == "measuringrevisor");
    public bool IsAdministrator => IsLoggedIn && CustomerRoles.Any(x => x.SystemName.ToLowerInvariant() == "administrators");
    /// <summary>
    /// IsAdministrator already requires a customer, so CustomerDto is set here. Developer status
    /// also needs the administrator's email to contain one of three fixed fragments.
    /// </summary>
    public bool IsDeveloper => IsAdministrator && (CustomerDto!.Email.Contains("@devteam.example") || CustomerDto.Email.Contains("devservers@") || CustomerDto.Email.Contains("@devhost.example"));

    public Mango.Nop.Core.Dtos.CustomerDto? CustomerDto { get; private set; }
    public Func<string, string, Task<MgLoginModelResponse>>? LoginFunc { get; set; }
    public Func<int, Task<List<CustomerRole>>>? GetRolesFunc { get; set; }
    public List<CustomerRole> CustomerRoles { get; private set; } = [];
    public List<CustomerDto> MeasuringUsers { get; set; } = [];
    /// <summary>
    /// The server's answer to the last login attempt, with its ErrorMessage when it was refused.
    /// </summary>
    public MgLoginModelResponse? LoginModelResponse { get; private set; }

    public LoggedInModel()
    {
    }

    public LoggedInModel(ISecureCredentialService secureCredentialService)
    {
        _secureCredentialService = secureCredentialService;
    }

    /// <summary>
    /// Attempts to automatically log in using stored credentials.
    /// </summary>
    /// <returns>True if auto-login succeeded, otherwise false.</returns>
    public async Task<bool> TryAutoLoginAsync()
    {
        // An existing session is returned as is, without reading stored credentials.
        if (IsLoggedIn) return IsLoggedIn;

        var storedCredentials = await GetStoredCredentialsAsync();
        if (storedCredentials == null) return IsLoggedIn;

        // LoginAsync saves by default, so a successful auto-login writes the same stored pair
        // back.
        await LoginAsync(storedCredentials.Email, storedCredentials.Password);

        return IsLoggedIn;
    }

    /// <summary>
    /// Performs login with provided credentials.
    /// </summary>
    /// <param name="email">User email.</param>
    /// <param name="password">User password.</param>
    /// <param name="saveCredentials">Whether to save credentials for future auto-login (default: true).</param>
    /// <returns>True if login succeeded, otherwise false.</returns>
    public async Task<bool> LoginAsync(string email, string password, bool saveCredentials = true)
    {
        // Without LoginFunc no attempt is made, and the result is false unless a session already
        // exists.
        if (IsLoggedIn || LoginFunc == null) return IsLoggedIn;

        // Kept even when the login is refused, so callers can read its error message.
        var loginModelResponse = LoginModelResponse = await LoginFunc(email, password);

        if (loginModelResponse is { IsSuccesLogin: true })
        {
            await SetupLoggedInUser(loginModelResponse.CustomerDto!);

            // Credentials are saved only after a successful login, so a refused attempt never
            // replaces the stored pair.
            if (saveCredentials)
                await SaveCredentialsAsync(email, password);
        }

        return IsLoggedIn;
    }

    /// <summary>
    /// Logs out the current user.
    /// </summary>
    public async Task LogOutAsync()
    {
        // Unlike LogOut, this also clears the stored credentials that TryAutoLoginAsync reads.
        await ClearCredentialsAsync();
        ClearCustomer();
    }

    public void SetCustomer(CustomerDto customerDto)
    {
        ClearCustomer();

        // A null argument leaves the model logged out.
        if (customerDto != null)
            CustomerDto = customerDto;
    }

    public void SetCustomerRoles(List<CustomerRole> customerRoles)
    {
        CustomerRoles.Clear();
        CustomerRoles.AddRange(customerRoles);
    }

    public void ClearCustomer()
    {
        CustomerDto = null;
        CustomerRoles.Clear();
    }

    public void LogOut()
    {
        ClearCustomer();
    }

    public async Task<StoredCredentials?> GetStoredCredentialsAsync()
    {
        if (_secureCredentialService == null) return null;

        return await _secureCredentialService.GetCredentialsAsync();
    }

    public async Task SaveCredentialsAsync(string email, string password)
    {
        if (_secureCredentialService == null) return;

        await _secureCredentialService.SaveCredentialsAsync(email, password);
    }

    public async Task ClearCredentialsAsync()
    {
        if (_secureCredentialService == null) return;

        await _secureCredentialService.ClearCredentialsAsync();
    }

    private async Task SetupLoggedInUser(CustomerDto customerDto)
    {
        SetCustomer(customerDto);

        if (GetRolesFunc != null)
        {
            // With no GetRolesFunc, or a null result from it, roles stay empty and IsRevisor and
            // IsAdministrator stay false.
            var roles = await GetRolesFunc(customerDto.Id);
            if (roles != null)
                SetCustomerRoles(roles);
        }
    }
}
