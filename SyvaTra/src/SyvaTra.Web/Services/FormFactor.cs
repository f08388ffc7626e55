using SyvaTra.Shared.Services;

namespace SyvaTra.Web.Services;

/// <summary>
/// The app runs in a browser, served by this web host.
/// </summary>
public class FormFactor : IFormFactor
{
    public string GetFormFactor() => "Web";

    public string GetPlatform() => Environment.OSVersion.ToString();
}
