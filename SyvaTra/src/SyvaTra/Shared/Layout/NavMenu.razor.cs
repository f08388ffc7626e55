/*
 * Menu component whose RefreshNavMenu re-renders it on demand; MainLayout calls it after login or
 * logout.
 */
using Microsoft.AspNetCore.Components;
using DraleLix.Common.Models;

namespace SyvaTra.Shared.Layout;

public partial class NavMenu : ComponentBase
{
  #region Injects

  [Inject] private LoggedInModel LoggedInModel { get; set; } = null!;

  #endregion

  public void RefreshNavMenu()
  {
    StateHasChanged();
  }
}
