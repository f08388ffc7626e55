/*
 * Filters entries against the logger's own LogLevel and sends each accepted entry to a list of log
 * writers, in list order. The list comes either from the LogWriters section of the configuration,
 * with each writer created by reflection, or from writers passed in. It also implements ILogger
 * from Microsoft.Extensions.Logging: IsEnabled maps the framework level onto LogLevel, and Log
 * formats the message and routes it to the matching level method. That call carries a possibly
 * shortened category, and an event name in place of the member name.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using TaldeLix.Core.Consts;
using TaldeLix.Core.Enums;
using TaldeLix.Utils.Extensions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using static TaldeLix.Core.Consts.AcEnv;
using static TaldeLix.Core.Consts.AppSettingKeys;

namespace TaldeLix.Core.Loggers;

public abstract class AcLoggerBase : IAcLoggerBase, ILogger
{
    /// <summary>
    /// Every BeginScope call returns this one shared instance, and its Dispose does nothing, so
    /// scope state is not kept.
    /// </summary>
    private sealed class NullScope : IDisposable
    {
        public static NullScope Instance { get; } = new();

        private NullScope() { }

        public void Dispose()
        {
            // NULL - no-op
        }
    }

    /// <summary>
    /// The level methods pass the current value to each writer when no category is given, so
    /// changing it takes effect on the next entry.
    /// </summary>
    public string CategoryName { get; set; }

    protected AcLoggerBase() : this(default) { }

    /// <summary>
    /// Filled by a constructor. ForEach runs the writers in insertion order, and an exception from
    /// one writer stops the remaining writers for that entry.
    /// </summary>
    protected readonly List<IAcLogWriterBase> LogWriters = new();

    /// <summary>
    /// This is the threshold: an entry passes when this value is at or below the entry's level, so
    /// lower values let more through.
    /// </summary>
    public LogLevel LogLevel { get; set; } = LogLevel.Error;
    public AppType AppType { get; set; } = AppType.Server;

    /// <summary>
    /// When true, shortens category names in logs (e.g., "TaldeLix.Services.Server.Units.AcUnit" → "AcUnit").
    /// </summary>
    public bool ShortenCategoryNames { get; set; } = true;

    /// <summary>
    /// Reads AppType and LogLevel, then builds one writer per child of the LogWriters section. A
    /// bad child is reported on standard error and skipped, so the list may end up shorter or
    /// empty.
    /// </summary>
    protected AcLoggerBase(string? categoryName)
    {
        CategoryName = categoryName ?? "...";
        AppType = AcEnv.GetEnum<AppType>(AppConfiguration, Logger.AppType);
        LogLevel = AcEnv.GetEnum<LogLevel>(AppConfiguration, Logger.LogLevel);

        foreach (var logWriter in AppConfiguration.GetSection(Logger.LogWriters).GetChildren())
        {
            try
            {
                var logWriterTypeString = logWriter[nameof(IAcLogWriterBase.LogWriterType)];
                Type? logWriterType;

                // The assignment runs only for non-blank strings. A name Type.GetType cannot
                // resolve yields null, and the entry is skipped.
                if (logWriterTypeString.IsNullOrWhiteSpace() || (logWriterType = Type.GetType(logWriterTypeString!)) == null)
                {
                    Console.Error.WriteLine(GetType().Name + "; logWriterTypeString not valid; logWriterTypeString: " + logWriterTypeString + ";");
                    continue;
                }

                // Each writer's level comes from its own entry. The logger's LogLevel still gates
                // entries before they reach any writer.
                var logLevel = AcEnv.GetEnum<LogLevel>(logWriter, nameof(IAcLogWriterBase.LogLevel));
                // The type needs a constructor taking (AppType, LogLevel, string?), such as
                // AcConsoleLogWriter's public one; if it is missing, the call throws and the catch
                // below reports it. The as cast yields null for a type that is not an
                // IAcLogWriterBase.
                var writer = Activator.CreateInstance(logWriterType, AppType, logLevel, CategoryName) as IAcLogWriterBase;

                if (writer != null)
                    LogWriters.Add(writer);
                else
                    Console.Error.WriteLine(GetType().Name + "; Can't create logWriterType instance; logWriterType: " + logWriterType?.AssemblyQualifiedName + ";");
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"{GetType().Name}; {e}");
            }
        }
    }

    /// <summary>
    /// Uses the configured AppType and LogLevel with only the given writers; the LogWriters section
    /// is not scanned.
    /// </summary>
    protected AcLoggerBase(string? categoryName, params IAcLogWriterBase[] logWriters)
        : this(AcEnv.GetEnum<AppType>(AppConfiguration, Logger.AppType), AcEnv.GetEnum<LogLevel>(AppConfiguration, Logger.LogLevel), categoryName, logWriters)
    {
    }

    /// <summary>
    /// Reads no configuration. An empty writers array leaves a logger that accepts entries but
    /// writes them nowhere.
    /// </summary>
    protected AcLoggerBase(AppType appType, LogLevel logLevel, string? categoryName, params IAcLogWriterBase[] logWriters)
    {
        AppType = appType;
        LogLevel = logLevel;
        CategoryName = categoryName ?? "...";

        foreach (var logWriter in logWriters)
            LogWriters.Add(logWriter);
    }

    /// <summary>
    /// Returns a new list on each call, so callers can change it without touching LogWriters; the
    /// writer objects themselves are shared.
    /// </summary>
    public List<IAcLogWriterBase> GetWriters => LogWriters.ToList();
    /// <summary>
    /// Returns the first writer of the requested type in list order, or null when none matches.
    /// </summary>
    public TLogWriter? Writer<TLogWriter>() where TLogWriter : IAcLogWriterBase => LogWriters.OfType<TLogWriter>().FirstOrDefault();

    public virtual void Detail(string text, string? categoryName = null, [CallerMemberName] string memberName = null!)
    {
        // The logger's threshold is checked first. Each writer then gets the explicit category or
        // this logger's CategoryName, plus the caller's member name.
        if (LogLevel <= LogLevel.Detail)
            LogWriters.ForEach(x => x.Detail(text, categoryName ?? CategoryName, memberName));
    }

    [Conditional("DEBUG")]
    public void DetailConditional(string text, string? categoryName = null, [CallerMemberName] string memberName = null!) => Detail(text, categoryName, memberName);

    //-------------------------------------------------------------------------------------

    public virtual void Debug(string text, string? categoryName = null, [CallerMemberName] string memberName = null!)
    {
        if (LogLevel <= LogLevel.Debug)
            LogWriters.ForEach(x => x.Debug(text, categoryName ?? CategoryName, memberName));
    }

    [Conditional("DEBUG")]
    public void DebugConditional(string text, string? categoryName = null, [CallerMemberName] string memberName = null!) => Debug(text, categoryName, memberName);

    //-------------------------------------------------------------------------------------

    public virtual void Info(string text, string? categoryName = null, [CallerMemberName] string memberName = null!)
    {
        if (LogLevel <= LogLevel.Info)
            LogWriters.ForEach(x => x.Info(text, categoryName ?? CategoryName, memberName));
    }

    [Conditional("DEBUG")]
    public void InfoConditional(string text, string? categoryName = null, [CallerMemberName] string memberName = null!) => Info(text, categoryName, memberName);

    //-------------------------------------------------------------------------------------

    public virtual void Warning(string text, string? categoryName = null, [CallerMemberName] string memberName = null!)
    {
        if (LogLevel <= LogLevel.Warning)
            LogWriters.ForEach(x => x.Warning(text, categoryName ?? CategoryName, memberName));
    }

    [Conditional("DEBUG")]
    public void WarningConditional(string text, string? categoryName = null, [CallerMemberName] string memberName = null!) => Warning(text, categoryName, memberName);

    //-------------------------------------------------------------------------------------

    public virtual void Suggest(string text, string? categoryName = null, [CallerMemberName] string memberName = null!)
    {
        if (LogLevel <= LogLevel.Suggest)
            LogWriters.ForEach(x => x.Suggest(text, categoryName ?? CategoryName, memberName));
    }

    [Conditional("DEBUG")]
    public void SuggestConditional(string text, string? categoryName = null, [CallerMemberName] string memberName = null!) => Suggest(text, categoryName, memberName);

    //-------------------------------------------------------------------------------------

    public virtual void Error(string text, Exception? ex = null, string? categoryName = null, [CallerMemberName] string memberName = null!)
    {
        if (LogLevel <= LogLevel.Error)
            LogWriters.ForEach(x => x.Error(text, ex, categoryName ?? CategoryName, memberName));
    }

    [Conditional("DEBUG")]
    public void ErrorConditional(string text, Exception? ex = null, string? categoryName = null, [CallerMemberName] string memberName = null!) => Error(text, ex, categoryName, memberName);

    //-------------------------------------------------------------------------------------

    public void Write(AppType appType, LogLevel logLevel, string logText, string callerMemberName, string categoryName) => Write(appType, logLevel, logText, callerMemberName, categoryName, null, null);

    [Conditional("DEBUG")]
    public void WriteConditional(AppType appType, LogLevel logLevel, string logText, string callerMemberName, string categoryName) => Write(appType, logLevel, logText, callerMemberName, categoryName, null, null);

    //-------------------------------------------------------------------------------------

    public void Write(AppType appType, LogLevel logLevel, string logText, string callerMemberName, string categoryName, Exception? ex) => Write(appType, logLevel, logText, callerMemberName, categoryName, ex?.GetType().Name, ex?.ToString());

    [Conditional("DEBUG")]
    public void WriteConditional(AppType appType, LogLevel logLevel, string logText, string callerMemberName, string categoryName, Exception? ex) => Write(appType, logLevel, logText, callerMemberName, categoryName, ex);

    //-------------------------------------------------------------------------------------

    public virtual void Write(AppType appType, LogLevel logLevel, string logText, string callerMemberName, string categoryName, string? errorType, string? exMessage)
    {
        // Compares the passed level with the logger's threshold; appType plays no part in
        // filtering.
        if (LogLevel <= logLevel)
            LogWriters.ForEach(x => x.Write(appType, logLevel, logText, callerMemberName, categoryName ?? CategoryName, errorType, exMessage));
    }

    [Conditional("DEBUG")]
    public void WriteConditional(AppType appType, LogLevel logLevel, string logText, string callerMemberName, string categoryName, string? errorType, string? exMessage) => Write(appType, logLevel, logText, callerMemberName, categoryName, errorType, exMessage);

    //-------------------------------------------------------------------------------------

    public void Write(IAcLogItemClient logItem)
    {
        // The item's level is converted to LogLevel by its numeric value.
        if (LogLevel <= (LogLevel)logItem.LogLevel)
            LogWriters.ForEach(x => x.Write(logItem));
    }

    [Conditional("DEBUG")]
    public void WriteConditional(IAcLogItemClient logItem) => Write(logItem);

    //-------------------------------------------------------------------------------------

    // ============================================================
    // ILogger jellegű metódusok (Microsoft.Extensions.Logging)
    // ============================================================

    /// <inheritdoc />
    public IDisposable BeginScope<TState>(TState state) => NullScope.Instance;

    /// <inheritdoc />
    public bool IsEnabled(Microsoft.Extensions.Logging.LogLevel logLevel)
    {
        // LogLevel mapping: Microsoft.Extensions.Logging.LogLevel → AcLoggerBase.LogLevel
        var acLogLevel = MapFromMsLogLevel(logLevel);
        // With LogLevel at Warning, a framework Warning maps to Warning and passes, because
        // Warning <= Warning. None maps to Disabled.
        return LogLevel <= acLogLevel;
    }

    /// <inheritdoc />
    public void Log<TState>(
        Microsoft.Extensions.Logging.LogLevel logLevel,
        EventId eventId,
        TState state,
        Exception? exception,
        Func<TState, Exception?, string> formatter)
    {
        // Runs the same check as IsEnabled, so the formatter is never called for a filtered entry.
        if (!IsEnabled(logLevel))
            return;

        var message = formatter(state, exception);
        // An empty message with no exception is dropped. With an exception, an empty message still
        // goes on.
        if (string.IsNullOrEmpty(message) && exception == null)
            return;

        // The formatted message is passed as the text argument of the level methods below.
        var callerMemberName = message;
        // For example, "TaldeLix.Services.Server.Units.AcUnit" becomes "AcUnit". This value is
        // passed as the category and overrides CategoryName.
        var shortenedCategory = ShortenCategoryNames ? GetShortCategoryName(CategoryName) : CategoryName;
        // This value fills the member-name slot: EventId(7, "Startup") gives "Startup:7", and an
        // event with no name gives "Log".
        var eventName = !string.IsNullOrEmpty(eventId.Name) ? $"{eventId.Name}:{eventId.Id}" : "Log";

        // Only Error and Critical forward the exception; Trace to Warning pass just the message.
        // Each level method checks the threshold again.
        switch (logLevel)
        {
            case Microsoft.Extensions.Logging.LogLevel.Trace:
                Detail(callerMemberName, shortenedCategory, eventName);
                break;
            case Microsoft.Extensions.Logging.LogLevel.Debug:
                Debug(callerMemberName, shortenedCategory, eventName);
                break;
            case Microsoft.Extensions.Logging.LogLevel.Information:
                Info(callerMemberName, shortenedCategory, eventName);
                break;
            case Microsoft.Extensions.Logging.LogLevel.Warning:
                Warning(callerMemberName, shortenedCategory, eventName);
                break;
            case Microsoft.Extensions.Logging.LogLevel.Error:
                Error(callerMemberName, exception, shortenedCategory, eventName);
                break;
            case Microsoft.Extensions.Logging.LogLevel.Critical:
                // Critical uses Error's level and is told apart only by this prefix.
                Error("[CRITICAL] " + callerMemberName, exception, shortenedCategory, eventName);
                break;
            case Microsoft.Extensions.Logging.LogLevel.None:
                // Disabled
                break;
        }
    }

    /// <summary>
    /// Keeps the text after the last dot. A name without dots is returned unchanged, a trailing dot
    /// gives an empty string, and null or empty input is returned as is.
    /// </summary>
    private static string GetShortCategoryName(string categoryName)
    {
        if (string.IsNullOrEmpty(categoryName))
            return categoryName;

        var lastDotIndex = categoryName.LastIndexOf('.');
        return lastDotIndex >= 0 ? categoryName[(lastDotIndex + 1)..] : categoryName;
    }

    /// <summary>
    /// Critical folds into Error and None into Disabled. Any value outside the named members maps
    /// to Info.
    /// </summary>
    private static LogLevel MapFromMsLogLevel(Microsoft.Extensions.Logging.LogLevel msLogLevel) => msLogLevel switch
    {
        Microsoft.Extensions.Logging.LogLevel.Trace => LogLevel.Detail,
        Microsoft.Extensions.Logging.LogLevel.Debug => LogLevel.Debug,
        Microsoft.Extensions.Logging.LogLevel.Information => LogLevel.Info,
        Microsoft.Extensions.Logging.LogLevel.Warning => LogLevel.Warning,
        Microsoft.Extensions.Logging.LogLevel.Error => LogLevel.Error,
        Microsoft.Extensions.Logging.LogLevel.Critical => LogLevel.Error,
        Microsoft.Extensions.Logging.LogLevel.None => LogLevel.Disabled,
        _ => LogLevel.Info
    };

    //-------------------------------------------------------------------------------------
}
