/*
 * Code-behind for the login page. On initialization it builds a logger from the injected writers.
 * If nobody is logged in, it loads the measuring users; otherwise it only shows the current roles.
 * A login, started by the button or by Enter in the password field, checks the input and calls
 * LoggedInModel.LoginAsync with the selected user's email. It then fills the roles text or keeps
 * the error response, invokes the cascaded UpdateStyle callback, and on success goes to the root
 * page.
 */
using TaldeLix.Utils.Extensions;
using DevExpress.Blazor;
using DraleLix.Common.Models;
using SyvaTra.Shared.Databases;
using SyvaTra.Shared.Services;
using SyvaTra.Shared.Services.Loggers;
using SyvaTra.Shared.Services.SignalRs;
using Mango.Nop.Core.Dtos;
using Mango.Nop.Core.Loggers;
using Mango.Nop.Core.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using ILogger = Mango.Nop.Core.Loggers.ILogger;

namespace SyvaTra.Shared.Pages;

[Route("/Login")]
public partial class Login : ComponentBase
{
    [Inject] public required IEnumerable<TaldeLix.Core.Loggers.IAcLogWriterClientBase> LogWriters { get; set; }
    [Inject] public required DraleLixSignalRClient DraleLixSignalRClient { get; set; }
    [Inject] public required LoggedInModel LoggedInModel { get; set; }
    [Inject] public required NavigationManager NavManager { get; set; }

    private ILogger _logger = null!;

    #region Login

    private CustomerDto? SelectedUser { get; set; }
    private MgLoginModelResponse LoginModelResponse { get; set; } = null!;
    private string _rolesText = string.Empty;

    #endregion

    private string PasswordValue { get; set; } = string.Empty;


    [CascadingParameter] public EventCallback UpdateStyle { get; set; }

    protected override async Task OnInitializedAsync()
    {
        // The logger must be created before anything else runs, because the very next line writes
        // to it.
        _logger = new LoggerClient<Login>(LogWriters.ToArray());
        _logger.Info($"{nameof(OnInitializedAsync)}");

        if (!LoggedInModel.IsLoggedIn)
        {
            await LoadMeasuringUsersAsync();
        }
        else
        {
            _rolesText = string.Join("; ", LoggedInModel.CustomerRoles.Select(x => x.Name));
        }

        await base.OnInitializedAsync();
    }

    private async Task LoadMeasuringUsersAsync()
    {
        // The type-keyed semaphore stops concurrent initializations from fetching at the same
        // time. Because of the Count check, users are fetched only while the shared list is empty.
        // A null reply becomes an empty list, so the next visit fetches again. SelectedUser is
        // preselected only in the call that fetches; otherwise it stays null until the user picks
        // one.
        using (await ObjectLock.GetSemaphore<CustomerDto>().UseWaitAsync())
        {
            if (LoggedInModel.MeasuringUsers.Count == 0)
            {
                LoggedInModel.MeasuringUsers = await DraleLixSignalRClient.GetMeasuringUsers() ?? new List<CustomerDto>();
                SelectedUser = LoggedInModel.MeasuringUsers.FirstOrDefault();
            }
        }
    }

    private async Task OnLoginClick()
    {
        // An already logged-in user can't start a second login.
        if (LoggedInModel.IsLoggedIn) return;

        _rolesText = string.Empty;

        if (!ValidateLoginInput()) return;

        // SelectedUser can't be null here because ValidateLoginInput passed. On failure the
        // model's response replaces the shown one only when it isn't null.
        if (await LoggedInModel.LoginAsync(SelectedUser!.Email, PasswordValue, true))
        {
            _rolesText = string.Join("; ", LoggedInModel.CustomerRoles.Select(x => x.Name));
        }
        else LoginModelResponse = LoggedInModel.LoginModelResponse ?? LoginModelResponse;

        // The style callback runs after both success and failure.
        await UpdateStyle.InvokeAsync();

        // Navigates within the app without a forced reload and without replacing the history
        // entry.
        if (LoggedInModel.IsLoggedIn) NavManager.NavigateTo("/", false, false);

        StateHasChanged();
    }

    private bool ValidateLoginInput()
    {
        if (SelectedUser == null || PasswordValue.IsNullOrWhiteSpace())
        {
            LoginModelResponse = new MgLoginModelResponse { ErrorMessage = "Válasszon felhsználót és adja meg a jelszavát!" };
            return false;
        }

        return true;
    }


    /// <summary>
    /// Only Enter starts a login, and only while logged out, so it goes through the same validation
    /// as the button.
    /// </summary>
    protected async Task OnPasswordKeyDown(KeyboardEventArgs e)
    {
        if (!LoggedInModel.IsLoggedIn && e.Key == "Enter") await OnLoginClick();
    }

    private string GetImageFileName(CustomerDto employee)
    {
        return string.Empty;
    }
}
