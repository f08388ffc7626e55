namespace TaldeLix.Core.Consts;

/// <summary>
/// Configuration paths read from appsettings.json.
/// </summary>
public static class AppSettingKeys
{
    public static class Logger
    {
        public const string AppType = "Logger:AppType";
        public const string LogLevel = "Logger:LogLevel";
        public const string LogWriters = "Logger:LogWriters";
    }
}
