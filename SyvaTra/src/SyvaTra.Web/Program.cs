using SyvaTra.Web;
using SyvaTra.Web.Components;

var builder = WebApplication.CreateBuilder(args);
// Serves the referenced projects' static files (_content/..., _framework/...) from the build output in every environment.
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddSyvaTraServices(builder.Configuration);

var app = builder.Build();

app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(SyvaTra.Shared.Routes).Assembly);

app.Run();
