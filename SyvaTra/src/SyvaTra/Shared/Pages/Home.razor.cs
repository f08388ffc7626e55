/*
 * Component for the root route that receives navigation, login state and form-factor services by
 * injection. Factor and Platform call IFormFactor on every read, so they are never cached.
 */
using DevExpress.Blazor;
using DraleLix.Common.Models;
using SyvaTra.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;

namespace SyvaTra.Shared.Pages;

[Route("/")]
public partial class Home : ComponentBase
{
    [Inject] public required NavigationManager NavManager { get; set; }
    [Inject] public required LoggedInModel LoggedInModel { get; set; }
    [Inject] private IFormFactor FormFactor { get; set; } = null!;


    private string Factor => FormFactor.GetFormFactor();
    private string Platform => FormFactor.GetPlatform();
}
