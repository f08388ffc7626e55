/*
 * Program calls this before Build. It sets one process-wide client setting, then adds scoped
 * services for the pages and the client log writer.
 */
using DevExpress.Blazor;
using DraleLix.Common;
using DraleLix.Common.Loggers;
using DraleLix.Common.Models;
using DraleLix.Common.Services;
using SyvaTra.Shared.Databases;
using SyvaTra.Shared.Services;
using SyvaTra.Shared.Services.SignalRs;
using SyvaTra.Web.Services;
using TaldeLix.Core.Loggers;

namespace SyvaTra.Web;

public static class ServiceRegistration
{
    /// <summary>
    /// Points the client at the back-office server named in the settings (DraleLixServer:BaseUrl)
    /// and registers what the pages inject, one per circuit.
    /// </summary>
    public static IServiceCollection AddSyvaTraServices(this IServiceCollection services, IConfiguration configuration)
    {
        // A static field, so the value holds for every circuit in the process; when the key is
        // absent, the value BaseUrl already had is kept.
        DraleLixConstClient.BaseUrl = configuration["DraleLixServer:BaseUrl"] ?? DraleLixConstClient.BaseUrl;

        services.AddScoped<IAcLogWriterClientBase, SignaRClientLogItemWriter>();
        services.AddScoped<DraleLixSignalRClient>();
        services.AddScoped<DatabaseClient>();
        services.AddScoped<ISecureCredentialService, SecureCredentialService>();
        // A factory, so LoggedInModel gets the ISecureCredentialService of the same scope through
        // its constructor.
        services.AddScoped(sp => new LoggedInModel(sp.GetRequiredService<ISecureCredentialService>()));
        services.AddScoped<IFormFactor, FormFactor>();
        services.AddScoped<IDialogService, DialogService>();
        services.AddScoped<IToastNotificationService, ToastNotificationService>();

        return services;
    }
}
