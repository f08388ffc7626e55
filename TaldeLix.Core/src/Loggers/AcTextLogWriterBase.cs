/*
 * Formats each log entry into one diagnostic text line and passes it to WriteText, which derived
 * writers use to output it. Both Write overloads drop entries below the writer's LogLevel. Shorter
 * GetDiagnosticText overloads fill in the writer's app type, the current UTC time and the managed
 * thread id before the full overload builds the line.
 */
using System;
using Microsoft.Extensions.Logging;
using TaldeLix.Core.Consts;
using TaldeLix.Core.Enums;
using TaldeLix.Utils.Extensions;

namespace TaldeLix.Core.Loggers;

public abstract class AcTextLogWriterBase : AcLogWriterBase, IAcTextLogWriterBase
{
    protected AcTextLogWriterBase() : this((string?)null) { }
    protected AcTextLogWriterBase(string? categoryName = null) : base(categoryName) { }
    protected AcTextLogWriterBase(AppType appType, LogLevel logLevel, string? categoryName = null) : base(appType, logLevel, categoryName) { }

    public override void Write(AppType appType, LogLevel logLevel, string logText, string callerMemberName, string categoryName, string errorType, string ex)
    {
        if (logLevel < LogLevel) return;

        WriteText(GetDiagnosticText(appType,logLevel, logText, callerMemberName, categoryName, errorType, ex), logLevel);
    }

    public override void Write(IAcLogItemClient logItem)
    {
        if (logItem.LogLevel < LogLevel) return;

        WriteText(GetDiagnosticText(logItem), logItem.LogLevel);
    }

    /// <summary>
    /// Throws unless overridden, so a derived writer must supply it before any entry passes the
    /// level check.
    /// </summary>
    protected virtual void WriteText(string logText, LogLevel loglevel) => throw new NotImplementedException();

    protected string GetDiagnosticText(IAcLogItemClient logItem) => GetDiagnosticText(logItem.TimeStampUtc, logItem.AppType, logItem.LogLevel, logItem.ThreadId,
        logItem.Text, logItem.CallerName, logItem.CategoryName, logItem.ErrorType, logItem.Exception);

    protected string GetDiagnosticText(LogLevel logLevel, string logText, string callerMemberName, string? categoryName = null, Exception? ex = null) => GetDiagnosticText(AppType, logLevel, logText, callerMemberName, categoryName, ex?.GetType().Name, ex?.ToString());
    protected string GetDiagnosticText(AppType appType, LogLevel logLevel, string logText, string callerMemberName, string? categoryName, string? errorType, string? exMessage) => GetDiagnosticText(DateTime.UtcNow, appType, logLevel, Environment.CurrentManagedThreadId, logText, callerMemberName, categoryName, errorType, exMessage);

    protected string GetDiagnosticText(DateTime utcNow, AppType appType, LogLevel logLevel, int threadId, string logText, string callerMemberName, string? categoryName, string? errorType, string? exMessage)
    {
        // Repeats the level check so that direct callers of these protected overloads get an empty
        // string for entries below LogLevel.
        if (LogLevel > logLevel) return string.Empty;

        if (categoryName.IsNullOrWhiteSpace()) categoryName = CategoryName;

        // The timestamp is shown in local time and the app type is cut to its first letter. The
        // level and category/caller columns are left-aligned to 9 and 54 characters, and the
        // thread id is right-aligned to 5.
        return $"[{utcNow.ToLocalTime():HH:mm:ss.fff}] [{appType.ToString()[0]}] {"[" + logLevel.ToString() + "]",-9} {"[" + categoryName + "->" + callerMemberName + "]",-54}  {"[" + threadId + "]",5} {logText}{ErrorText(errorType,exMessage)}";
    }

    protected string ErrorText(Exception? ex) => ex == null ? string.Empty : ErrorText(ex.GetType().Name, ex.ToString());

    protected virtual string ErrorText(string? errorType, string? exMessage)
    {
        if (errorType.IsNullOrWhiteSpace() && exMessage.IsNullOrWhiteSpace()) return string.Empty;
        // A message with no error type yields nothing; otherwise the upper-cased type and the
        // message follow on a new line.
        return string.IsNullOrWhiteSpace(errorType) ? string.Empty : $"{AcEnv.NL}[{errorType.ToUpper()}]: {exMessage}";
    }
}
