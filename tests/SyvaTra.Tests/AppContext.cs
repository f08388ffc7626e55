using DraleLix.Common.Models;
using DraleLixServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SyvaTra.Shared.Layout;
using SyvaTra.Web;
using TaldeLix.Core.Consts;

// The client reads the static DraleLixConstClient.BaseUrl when it is created: the test classes,
// each with its own server, run one after the other so that each client reaches its own server.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SyvaTra.Tests;

/// <summary>
/// The back-office server stand-in, started once per test class on the loopback address of the
/// test settings, with a fresh store.
/// </summary>
public sealed class ServerFixture : IAsyncLifetime
{
    private WebApplication _server = null!;
    public string Url { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        _server = DraleLixServerApp.Build(["--urls", AcEnv.AppConfiguration["AppTests:ServerUrl"]!]);
        await _server.StartAsync();
        Url = _server.Urls.First();
    }

    public async Task DisposeAsync() => await _server.DisposeAsync();
}

/// <summary>
/// A bUnit context with the services registered as the web host registers them, pointed at the
/// server stand-in; pages render inside MainLayout as the router renders them.
/// </summary>
public abstract class AppContext : BunitContext
{
    protected static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);

    protected AppContext(ServerFixture server)
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        var settings = new ConfigurationBuilder().AddInMemoryCollection([new("DraleLixServer:BaseUrl", server.Url)]).Build();
        // What AddInteractiveServerComponents brings in the host.
        Services.AddDataProtection();
        Services.AddScoped<ProtectedLocalStorage>();
        Services.AddSyvaTraServices(settings);
    }

    protected LoggedInModel LoggedInModel => Services.GetRequiredService<LoggedInModel>();

    protected NavigationManager Navigation => Services.GetRequiredService<NavigationManager>();

    /// <summary>Renders the page at its route inside MainLayout.</summary>
    protected IRenderedComponent<MainLayout> RenderPage<TPage>(string route) where TPage : IComponent
    {
        Navigation.NavigateTo(route);
        return Render<MainLayout>(p => p.Add(x => x.Body, b => { b.OpenComponent<TPage>(0); b.CloseComponent(); }));
    }

    /// <summary>Logs in through the Login page as the seed user with the given e-mail.</summary>
    protected async Task<IRenderedComponent<MainLayout>> LogInAsync(string email, string password)
    {
        var cut = RenderPage<SyvaTra.Shared.Pages.Login>("/Login");
        cut.WaitForAssertion(() => Assert.Contains(LoggedInModel.MeasuringUsers, x => x.Email == email), Wait);
        var index = LoggedInModel.MeasuringUsers.FindIndex(x => x.Email == email);
        await cut.InvokeAsync(() => cut.Find("select").Change(index.ToString()));
        await cut.InvokeAsync(() => cut.Find("input[type=password]").Input(password));
        await cut.InvokeAsync(() => cut.FindAll("button").First(x => x.TextContent.Contains("Bejelentkezés")).Click());
        return cut;
    }
}
