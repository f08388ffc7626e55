/*
 * These are the two abstract Write forms every writer implements, plus the assembly-qualified type
 * name and level that IAcLogWriterBase reads.
 */
using TaldeLix.Core.Enums;

namespace TaldeLix.Core.Loggers;

public abstract partial class AcLogWriterBase
{
    public string LogWriterType => GetType().AssemblyQualifiedName!;

    LogLevel IAcLogWriterBase.LogLevel => LogLevel;

    public abstract void Write(AppType appType, LogLevel logLevel, string logText, string callerMemberName, string categoryName, string? errorType, string? exMessage);

    public abstract void Write(IAcLogItemClient logItem);
}
