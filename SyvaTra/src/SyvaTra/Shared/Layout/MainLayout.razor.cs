/*
 * Serves as the app's Blazor layout: it manages the login flow through the shared LoggedInModel
 * and shows a toast when an order notification arrives over SignalR. OnInitialized assigns the
 * login and role-lookup delegates and subscribes to SignalR messages. The first render then tries
 * an auto-login, and either redirects to /Login or refreshes the menu. Message handling fills the
 * toast fields, then shows the toast on the renderer's thread. Dispose removes the subscription.
 */
using TaldeLix.Core.Loggers;
using TaldeLix.Services.SignalRs;
using DevExpress.Blazor;
using DraleLix.Common.Dtos;
using DraleLix.Common.Models;
using DraleLix.Common.Models.SignalRs;
using SyvaTra.Shared.Services.Loggers;
using SyvaTra.Shared.Services.SignalRs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Mango.Nop.Core.Dtos;
using Nop.Core.Domain.Customers;

// ReSharper disable AsyncVoidMethod

namespace SyvaTra.Shared.Layout;

public partial class MainLayout : LayoutComponentBase, IDisposable
{
  #region Injects

  [Inject] public required IEnumerable<IAcLogWriterClientBase> LogWriters { get; set; }
  [Inject] public required NavigationManager NavManager { get; set; }
  [Inject] public required LoggedInModel LoggedInModel { get; set; }
  [Inject] private IToastNotificationService ToastService { get; set; } = null!;
  [Inject] public required DraleLixSignalRClient DraleLixSignalRClient { get; set; }
  
  #endregion

  #region Private fields

  private NavMenu _navMenu = null!;
  private LoggerClient _logger = null!;
  private DxToast orderNotificationToast = null!;
  private string? toastMessage;
  private string? toastOrderNumber;
  private DateTime? toastDateOfReceipt;
  private string toastTitle = "Értesítő!";

  #endregion

  #region Properties

  /// <summary>
  /// Created against this component, so the layout re-renders after the callback completes.
  /// </summary>
  private EventCallback RefreshMainLayoutEventCallback => EventCallback.Factory.Create(this, RefreshMainLayout);

  /// <summary>
  /// Compares the whole URI, so /Login with a query string or a trailing slash does not count as
  /// the login page.
  /// </summary>
  private bool IsOnLoginPage => NavManager.Uri.Equals(NavManager.ToAbsoluteUri("/Login").ToString(), StringComparison.OrdinalIgnoreCase);

  #endregion

  #region Overrides

  protected override void OnInitialized()
  {
    _logger = new LoggerClient<MainLayout>([.. LogWriters]);
    _logger.Info("OnInitialized");

    // Login funkciók bekötése
    LoggedInModel.LoginFunc = DraleLixSignalRClient.LoginMeasuringUser;
    LoggedInModel.GetRolesFunc = DraleLixSignalRClient.GetCustomerRolesByCustomerId;

    //Subscribe to signalR notification events
    DraleLixSignalRClient.OnMessageReceived += SignalRClientOnMessageReceived;
  }

  protected override async Task OnAfterRenderAsync(bool firstRender)
  {
    // The auto-login and redirect run only once for each layout instance.
    if (!firstRender) return;
    
    // Automatikus login kísérlet (AutoLogin)
    await LoggedInModel.TryAutoLoginAsync();
    
    // A user who is not logged in but is already on /Login stays there, so the redirect does not
    // loop.
    if (!LoggedInModel.IsLoggedIn && !IsOnLoginPage)
    {
      // Ha nincs bejelentkezve és nem a login oldalon van, átirányítjuk
      NavManager.NavigateTo("/Login");
    }
    else if (LoggedInModel.IsLoggedIn)
    {
      // Ha be van jelentkezve, frissítjük a navigációs menüt
      RefreshMainLayout();
    }
  }

  #endregion

  #region Private methods

  private async Task SignalRClientOnMessageReceived(int messageTag, SignalResponseDataMessage? responseDataMessage)
  {
    // Only messages with tag 5 produce a toast, and only while someone is logged in.
    if (messageTag != 5 || LoggedInModel.IsLoggedIn == false) return;

    try
    {
      var notificationMessage = responseDataMessage?.GetResponseData<SignalRMessageToClientWithText<OrderDto>>();

      if (notificationMessage == null)
      {
        _logger.Error($"MainLayout.SignalRClientOnMessageReceived; notificationMessage == null; messageTag: {messageTag}");
        return;
      }

      // Reset toast state
      toastOrderNumber = null;
      toastDateOfReceipt = null;
      toastMessage = notificationMessage.Message;

      var orderDto = notificationMessage.Content;
      // An order is shown if the message has no order, if the user has measuring access, or if its
      // MeasurementOwnerId is 0, which means any user sees it.
      var hasAccessToOrder = orderDto == null || orderDto.HasMeasuringAccess(LoggedInModel.CustomerDto.Id, LoggedInModel.IsRevisor) || orderDto.MeasurementOwnerId == 0;

      if (orderDto != null && hasAccessToOrder)
      {
        toastOrderNumber = orderDto.CustomOrderNumber;
        toastDateOfReceipt = orderDto.DateOfReceipt;
      }

      // Orders the user cannot access produce no toast, no log entry and no re-render.
      if (!hasAccessToOrder) return;

      _logger.Debug($"MainLayout.SignalRClientOnMessageReceived; NotificationMessage received. {toastMessage}");

      // Frissítjük az UI-t a főszálon
      await InvokeAsync(() =>
      {
        orderNotificationToast?.Show();
        StateHasChanged();
      });
    }
    catch (Exception e)
    {
      _logger.Error($"MainLayout.SignalRClientOnMessageReceived ERROR; messageTag: {messageTag}", e);
    }
  }
  
  /// <summary>
  /// An async void handler has no caller to observe its failures, so every exception is caught and
  /// logged here.
  /// </summary>
  private async void OnLogoutClick()
  {
    try
    {
      await LoggedInModel.LogOutAsync();
      
      // Frissítjük a navigációs menüt
      RefreshMainLayout();
      
      // Átirányítás a bejelentkezési oldalra
      NavManager.NavigateTo("/Login");
    }
    catch (Exception)
    {
      // Nincs popup - csak log
      _logger.Error("OnLogoutClick error");
    }
  }

  /// <summary>
  /// Refresh the MainLayout when the user logs in or logs out.
  /// </summary>
  public void RefreshMainLayout()
  {
    // Frissítjük a navigációs menüt
    _navMenu.RefreshNavMenu();
    
    // Az egész komponenst újrarendereljük
    StateHasChanged();
  }

  public void Dispose()
  {
    // Unsubscribes so the client stops invoking a disposed layout.
    DraleLixSignalRClient.OnMessageReceived -= SignalRClientOnMessageReceived;
  }

  #endregion
}
