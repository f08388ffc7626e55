/*
 * Static logging facade for the whole process, backed by one private singleton that wraps a single
 * AcGlobalLoggerBase. Every static member forwards to that wrapped logger. The level methods put
 * "GLOBAL_LOGGER" in place of a null category and let the compiler fill in the calling member's
 * name. The Write overloads chain into the last one, which passes its arguments on unchanged.
 */
using System.Runtime.CompilerServices;
using TaldeLix.Core.Loggers;
using TaldeLix.Core.Enums;

namespace TaldeLix.Core.Server.Loggers;

public sealed class GlobalLogger
{
    /// <summary>
    /// Created once when the type is first used; the private constructor blocks any other instance.
    /// </summary>
    private static readonly GlobalLogger Instance = new();

    private readonly AcGlobalLoggerBase _logger = new ();

    private const string DefaultCategoryName = "GLOBAL_LOGGER";

    private GlobalLogger()
    { }

    public static List<IAcLogWriterBase> GetWriters => Instance._logger.GetWriters;

    public static LogLevel LogLevel => Instance._logger.LogLevel;
    public static AppType AppType => Instance._logger.AppType;

    public static TLogWriter Writer<TLogWriter>() where TLogWriter : IAcLogWriterBase => Instance._logger.Writer<TLogWriter>();

    /// <summary>
    /// Unless memberName is passed explicitly, it holds the calling method's name; for example,
    /// Info("x") inside Start logs under category GLOBAL_LOGGER with member Start.
    /// </summary>
    public static void Detail(string text, string? categoryName = null, [CallerMemberName] string? memberName = null) => Instance._logger.Detail(text, categoryName ?? DefaultCategoryName, memberName);
    public static void Debug(string text, string? categoryName = null, [CallerMemberName] string? memberName = null) => Instance._logger.Debug(text, categoryName ?? DefaultCategoryName, memberName);
    public static void Info(string text, string? categoryName = null, [CallerMemberName] string? memberName = null) => Instance._logger.Info(text, categoryName ?? DefaultCategoryName, memberName);
    public static void Warning(string text, string? categoryName = null, [CallerMemberName] string? memberName = null) => Instance._logger.Warning(text, categoryName ?? DefaultCategoryName, memberName);
    public static void Suggest(string text, string? categoryName = null, [CallerMemberName] string? memberName = null) => Instance._logger.Suggest(text, categoryName ?? DefaultCategoryName, memberName);
    public static void Error(string text, Exception? ex = null, string? categoryName = null, [CallerMemberName] string? memberName = null) => Instance._logger.Error(text, ex, categoryName ?? DefaultCategoryName, memberName);

    public static void Write(AppType appType, LogLevel logLevel, string logText, string callerMemberName, string categoryName) => Write(appType, logLevel, logText, callerMemberName, categoryName, errorType: null, exMessage: null);
    /// <summary>
    /// A null ex leaves both errorType and exMessage null through the ?. operators; an
    /// InvalidOperationException gives "InvalidOperationException" plus its full ToString text.
    /// </summary>
    public static void Write(AppType appType, LogLevel logLevel, string logText, string callerMemberName, string categoryName, Exception ex) => Write(appType, logLevel, logText, callerMemberName, categoryName, errorType: ex?.GetType().Name, exMessage: ex?.ToString());
    /// <summary>
    /// Unlike the level methods, the Write overloads apply no default category, so categoryName
    /// reaches the logger exactly as given.
    /// </summary>
    public static void Write(AppType appType, LogLevel logLevel, string logText, string callerMemberName, string categoryName, string? errorType, string? exMessage) => Instance._logger.Write(appType, logLevel, logText, callerMemberName, categoryName, errorType, exMessage);
}
