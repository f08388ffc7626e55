/*
 * Gives each log writer a category name, an application type and a level, and turns the per-level
 * helpers into calls to the Write overloads. The constructor that reads configuration looks for
 * this writer's own entry under the LogWriters section by its concrete type, and takes that
 * entry's level. The constructor that takes explicit values reads nothing. Each helper supplies
 * its fixed level, the caller's member name through CallerMemberName, and CategoryName when no
 * category is passed.
 */
using System.Diagnostics;
using TaldeLix.Core.Enums;
using TaldeLix.Core.Consts;
using TaldeLix.Utils.Extensions;
using Microsoft.Extensions.Configuration;
using System.Runtime.CompilerServices;
using static TaldeLix.Core.Consts.AppSettingKeys;

namespace TaldeLix.Core.Loggers;

public abstract partial class AcLogWriterBase : IAcLogWriterBase
{
    public string CategoryName { get; }

    protected AcLogWriterBase() : this(default) { }

    /// <summary>
    /// These defaults, Server and Error, stay in place until a constructor overwrites them, and
    /// they remain when configuration lookup fails.
    /// </summary>
    protected AppType AppType { get; set; } = AppType.Server;

    protected LogLevel LogLevel { get; set; } = LogLevel.Error;

    protected AcLogWriterBase(string? categoryName = null)
    {
        // A null category becomes "...".
        CategoryName = categoryName ?? "...";

        try
        {
            // This is read first, so an exception later in the block leaves AppType taken from
            // configuration while LogLevel keeps its default.
            AppType = AcEnv.GetEnum<AppType>(AcEnv.AppConfiguration, Logger.AppType);

            // Resolves each entry's type name as AcLoggerBase does, so the short form
            // "Namespace.Type, Assembly" finds this writer's entry.
            var logWriter = AcEnv.AppConfiguration.GetSection(Logger.LogWriters).GetChildren()
                .FirstOrDefault(logWriter => logWriter[nameof(IAcLogWriterBase.LogWriterType)] is { } typeName && Type.GetType(typeName) == GetType());

            // When no entry resolves to this concrete type, a message goes to standard error and
            // LogLevel stays Error.
            if (logWriter != null)
                LogLevel = AcEnv.GetEnum<LogLevel>(logWriter, nameof(IAcLogWriterBase.LogLevel));
            else
                Console.Error.WriteLine("Not found appSettings.json LogWriterType! " + GetType().Name);
        }
        catch (Exception e)
        {
            // Every exception from the configuration lookup is caught and printed, so this
            // constructor does not throw from this block.
            Console.Error.WriteLine($"{GetType().Name}; {e}");
        }
    }

    /// <summary>
    /// Takes AppType and LogLevel as given and reads no configuration.
    /// </summary>
    protected AcLogWriterBase(AppType appType, LogLevel logLevel, string? categoryName = null)
    {
        AppType = appType;
        LogLevel = logLevel;
        CategoryName = categoryName ?? "...";
    }

    #region AddLogMessages

    /// <summary>
    /// Each level helper forwards to the five-argument Write with its fixed level. The helper
    /// itself makes no level check.
    /// </summary>
    public void Detail(string text, string? categoryName = null, [CallerMemberName] string memberName = null!) => Write(AppType, LogLevel.Detail, text, memberName, categoryName ?? CategoryName);

    /// <summary>
    /// Conditional("DEBUG") removes calls to this method, argument evaluation included, from
    /// callers compiled without the DEBUG symbol.
    /// </summary>
    [Conditional("DEBUG")]
    public void DetailConditional(string text, string? categoryName = null, [CallerMemberName] string memberName = null!) => Detail(text, categoryName, memberName);

    //-------------------------------------------------------------------------------------

    public void Debug(string text, string? categoryName = null, [CallerMemberName] string memberName = null!) => Write(AppType, LogLevel.Debug, text, memberName, categoryName ?? CategoryName);

    [Conditional("DEBUG")]
    public void DebugConditional(string text, string? categoryName = null, [CallerMemberName] string memberName = null!) => Debug(text, categoryName, memberName);

    //-------------------------------------------------------------------------------------

    public void Info(string text, string? categoryName = null, [CallerMemberName] string memberName = null!) => Write(AppType, LogLevel.Info, text, memberName, categoryName ?? CategoryName);

    [Conditional("DEBUG")]
    public void InfoConditional(string text, string? categoryName = null, [CallerMemberName] string memberName = null!) => Info(text, categoryName, memberName);

    //-------------------------------------------------------------------------------------

    public void Warning(string text, string? categoryName = null, [CallerMemberName] string memberName = null!) => Write(AppType, LogLevel.Warning, text, memberName, categoryName ?? CategoryName);

    [Conditional("DEBUG")]
    public void WarningConditional(string text, string? categoryName = null, [CallerMemberName] string memberName = null!) => Warning(text, categoryName, memberName);

    //-------------------------------------------------------------------------------------

    public void Suggest(string text, string? categoryName = null, [CallerMemberName] string memberName = null!) => Write(AppType, LogLevel.Suggest, text, memberName, categoryName ?? CategoryName);

    [Conditional("DEBUG")]
    public void SuggestConditional(string text, string? categoryName = null, [CallerMemberName] string memberName = null!) => Suggest(text, categoryName, memberName);

    //-------------------------------------------------------------------------------------

    public void Error(string text, Exception? ex = null, string? categoryName = null, [CallerMemberName] string memberName = null!) => Write(AppType, LogLevel.Error, text, memberName, categoryName ?? CategoryName, ex);

    [Conditional("DEBUG")]
    public void ErrorConditional(string text, Exception? ex = null, string? categoryName = null, [CallerMemberName] string memberName = null!) => Error(text, ex, categoryName, memberName);

    #endregion AddLogMessages

    #region Write

    /// <summary>
    /// Passes null as both the error type and the exception message to the seven-argument Write.
    /// </summary>
    public void Write(AppType appType, LogLevel logLevel, string logText, string callerMemberName, string categoryName) => Write(appType, logLevel, logText, callerMemberName, categoryName, null, null);

    /// <summary>
    /// Behaves like the five-argument Write, but is compiled out of callers that lack DEBUG.
    /// </summary>
    [Conditional("DEBUG")]
    public void WriteConditional(AppType appType, LogLevel logLevel, string logText, string callerMemberName, string categoryName) => Write(appType, logLevel, logText, callerMemberName, categoryName, null, null);

    //----------------------

    public void Write(AppType appType, LogLevel logLevel, string logText, string callerMemberName, string categoryName, Exception? ex) => Write(appType, logLevel, logText, callerMemberName, categoryName, ex?.GetType().Name, ex?.ToString());

    /// <summary>
    /// Forwards to the exception overload, which turns ex into its type name and its ToString()
    /// text. Both are null when ex is null.
    /// </summary>
    [Conditional("DEBUG")]
    public void WriteConditional(AppType appType, LogLevel logLevel, string logText, string callerMemberName, string categoryName, Exception? ex) => Write(appType, logLevel, logText, callerMemberName, categoryName, ex);

    //----------------------

    [Conditional("DEBUG")]
    public void WriteConditional(AppType appType, LogLevel logLevel, string logText, string callerMemberName, string categoryName, string? errorType, string? exMessage) => Write(appType, logLevel, logText, callerMemberName, categoryName, errorType, exMessage);

    //----------------------

    [Conditional("DEBUG")]
    public void WriteConditional(IAcLogItemClient logItem) => Write(logItem);

    #endregion Write
}
