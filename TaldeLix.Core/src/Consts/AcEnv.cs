/*
 * Builds the process-wide configuration lazily from appsettings.json with environment variables
 * layered over it, caches it on first access, and adds extension helpers that parse a
 * configuration value into an enum.
 */
using Microsoft.Extensions.Configuration;

namespace TaldeLix.Core.Consts;

public static class AcEnv
{
    public static string NL => Environment.NewLine;

    private static IConfiguration? _appConfiguration;

    public static IConfiguration AppConfiguration => _appConfiguration ??= GetAppSettingsConfiguration();

    /// <summary>
    /// Enum.Parse here is case-sensitive and throws if the key is missing (a null value) or holds a
    /// name that is not defined in TEnum.
    /// </summary>
    public static TEnum GetEnum<TEnum>(this IConfiguration configuration, string configPath ) where TEnum : struct => 
        (TEnum)Enum.Parse(typeof(TEnum), configuration[configPath]);
    
    public static TEnum GetEnum<TEnum>(this IConfigurationSection section, string configPath ) where TEnum : struct => 
        (TEnum)Enum.Parse(typeof(TEnum), section[configPath]);

    static IConfiguration GetAppSettingsConfiguration(string appSettingsFileName = "appsettings.json")
    {
        // Environment variables are added after the JSON file, so a variable with the same key
        // overrides the file's value.
        var builder = new ConfigurationBuilder()
            .AddJsonFile(appSettingsFileName)
            .AddEnvironmentVariables()
            ;

        IConfigurationRoot configuration = builder.Build();

        return configuration;
    }

    public static ulong MaxLogItemsPerSession = 250UL;
}
