namespace TaldeLix.Core.Loggers;

/// <summary>
/// Severity of a log entry; a logger or writer passes entries at or above its own level.
/// </summary>
public enum LogLevel : byte
{
    Detail = 0,
    Trace = Detail,
    Debug = 1,
    Info = 2,
    Notify = 3,
    Suggest = 4,
    Warning = 5,
    Error = 6,
    Exception = Error,
    Disabled = 255,
}
