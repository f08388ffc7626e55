using System.Runtime.CompilerServices;
using TaldeLix.Core.Enums;

namespace TaldeLix.Core.Loggers;

/// <summary>
/// One log entry as a client sends it: when, where and what was written.
/// </summary>
public interface IAcLogItemClient
{
    DateTime TimeStampUtc { get; set; }
    AppType AppType { get; set; }
    LogLevel LogLevel { get; set; }
    int ThreadId { get; set; }
    string? CategoryName { get; set; }
    string? CallerName { get; set; }
    string? Text { get; set; }
    string? ErrorType { get; set; }
    string? Exception { get; set; }
}

/// <summary>
/// A destination of log entries. LogWriterType and LogLevel name the keys of a writer's entry in
/// the Logger:LogWriters settings.
/// </summary>
public interface IAcLogWriterBase
{
    string LogWriterType { get; }
    LogLevel LogLevel { get; }

    void Detail(string text, string? categoryName = null, [CallerMemberName] string memberName = null!);
    void Debug(string text, string? categoryName = null, [CallerMemberName] string memberName = null!);
    void Info(string text, string? categoryName = null, [CallerMemberName] string memberName = null!);
    void Warning(string text, string? categoryName = null, [CallerMemberName] string memberName = null!);
    void Suggest(string text, string? categoryName = null, [CallerMemberName] string memberName = null!);
    void Error(string text, Exception? ex = null, string? categoryName = null, [CallerMemberName] string memberName = null!);

    void Write(AppType appType, LogLevel logLevel, string logText, string callerMemberName, string categoryName, string? errorType, string? exMessage);
    void Write(IAcLogItemClient logItem);
}

/// <summary>
/// A writer that renders entries as text lines.
/// </summary>
public interface IAcTextLogWriterBase : IAcLogWriterBase { }

/// <summary>
/// A text writer that prints to the console.
/// </summary>
public interface IAcConsoleLogWriter : IAcTextLogWriterBase { }

/// <summary>
/// A writer registered in a client's services; the pages hand these to their loggers.
/// </summary>
public interface IAcLogWriterClientBase : IAcLogWriterBase { }

/// <summary>
/// A logger that passes accepted entries to its writers.
/// </summary>
public interface IAcLoggerBase
{
    void Info(string text, string? categoryName = null, [CallerMemberName] string memberName = null!);
    void Error(string text, Exception? ex = null, string? categoryName = null, [CallerMemberName] string memberName = null!);
    void Write(IAcLogItemClient logItem);
}
