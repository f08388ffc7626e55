/*
 * Both Write overloads end in WriteLogItem. The field form builds a new TLogItem stamped with the
 * current UTC time and managed thread id. The item form reuses the given item when it already is a
 * TLogItem, or else copies its fields into a new one.
 */
using TaldeLix.Core.Enums;

namespace TaldeLix.Core.Loggers;

/// <summary>
/// Base for writers that turn each entry into a TLogItem and hand it to WriteLogItemCallback;
/// entries below the writer's LogLevel are dropped.
/// </summary>
public abstract class AcLogItemWriterBase<TLogItem> : AcLogWriterBase where TLogItem : class, IAcLogItemClient
{
    protected AcLogItemWriterBase() : this((string?)null) { }
    protected AcLogItemWriterBase(string? categoryName) : base(categoryName) { }
    protected AcLogItemWriterBase(AppType appType, LogLevel logLevel, string? categoryName = null) : base(appType, logLevel, categoryName) { }

    public override void Write(AppType appType, LogLevel logLevel, string logText, string callerMemberName, string categoryName, string? errorType, string? exMessage)
        => WriteLogItem(CreateLogItem(DateTime.UtcNow, appType, Environment.CurrentManagedThreadId, logLevel, logText, callerMemberName, categoryName, errorType, exMessage));

    /// <summary>
    /// A TLogItem is passed on as the same instance, so a null CategoryName stays null; only the
    /// copy path fills a missing category with this writer's CategoryName.
    /// </summary>
    public override void Write(IAcLogItemClient logItem)
        => WriteLogItem(logItem as TLogItem ?? CreateLogItem(logItem.TimeStampUtc, logItem.AppType, logItem.ThreadId, logItem.LogLevel, logItem.Text, logItem.CallerName, logItem.CategoryName, logItem.ErrorType, logItem.Exception));

    protected TLogItem CreateLogItem(DateTime utcNow, AppType appType, int threadId, LogLevel logLevel, string? logText, string? callerMemberName, string? categoryName, string? errorType, string? exMessage)
    {
        var logItem = Activator.CreateInstance<TLogItem>();

        logItem.TimeStampUtc = utcNow;
        logItem.AppType = appType;
        logItem.ThreadId = threadId;
        logItem.LogLevel = logLevel;
        logItem.Text = logText;
        logItem.CallerName = callerMemberName;
        logItem.CategoryName = categoryName ?? CategoryName;
        logItem.ErrorType = errorType;
        logItem.Exception = exMessage;

        return logItem;
    }

    protected void WriteLogItem(TLogItem logItem)
    {
        // Example: at writer level Warning (5), an Info (2) item returns here while Error (6) goes
        // on; a writer at Disabled (255) passes only items that are themselves Disabled.
        if (logItem.LogLevel < LogLevel) return;

        WriteLogItemCallback(logItem);
    }

    protected abstract void WriteLogItemCallback(TLogItem logItem);
}
