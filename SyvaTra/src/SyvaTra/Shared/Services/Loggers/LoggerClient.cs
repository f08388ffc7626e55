/*
 * Client-side loggers that pass everything to the Logger base. Unless the caller supplies them,
 * the app type defaults to Client and the level to DraleLixConstClient.DefaultLogLevelClient. The
 * generic form uses the short type name of TCategory as its category.
 */
using TaldeLix.Core.Enums;
using TaldeLix.Core.Loggers;
using DraleLix.Common;
using Mango.Nop.Core.Loggers;

namespace SyvaTra.Shared.Services.Loggers;

public class LoggerClient : Logger, ILogger
{
    /// <summary>
    /// Chains to a null category with an empty writer array.
    /// </summary>
    public LoggerClient() : this(null) { }
    public LoggerClient(string? categoryName) : base(AppType.Client, DraleLixConstClient.DefaultLogLevelClient, categoryName, Array.Empty<IAcLogWriterBase>()) { }
    public LoggerClient(string? categoryName, params IAcLogWriterBase[] logWriters) : base(AppType.Client, DraleLixConstClient.DefaultLogLevelClient, categoryName, logWriters) { }
    public LoggerClient(AppType appType, LogLevel logLevel, string? categoryName, params IAcLogWriterBase[] logWriters) : base(appType, logLevel, categoryName, logWriters) { }
}

public class LoggerClient<TCategory> : LoggerClient, ILogger<TCategory>
{
    /// <summary>
    /// For example, LoggerClient&lt;Login&gt; logs under the category "Login".
    /// </summary>
    public LoggerClient(params IAcLogWriterBase[] logWriters) : base(AppType.Client, DraleLixConstClient.DefaultLogLevelClient, typeof(TCategory).Name, logWriters) { }
}
