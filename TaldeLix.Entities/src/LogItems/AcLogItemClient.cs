using MessagePack;
using TaldeLix.Core.Enums;
using TaldeLix.Core.Loggers;

namespace TaldeLix.Entities.LogItems;

/// <summary>
/// A log entry as a client sends it. The keys leave room between members, so server-side
/// subclasses such as AcLogItem can add theirs after the last one.
/// </summary>
[MessagePackObject]
public class AcLogItemClient : IAcLogItemClient
{
    [Key(5)] public DateTime TimeStampUtc { get; set; }
    [Key(15)] public AppType AppType { get; set; }
    [Key(20)] public LogLevel LogLevel { get; set; }
    [Key(25)] public int ThreadId { get; set; }
    [Key(30)] public string? CategoryName { get; set; }
    [Key(35)] public string? CallerName { get; set; }
    [Key(40)] public string? Text { get; set; }
    [Key(45)] public string? ErrorType { get; set; }
    [Key(50)] public string? Exception { get; set; }

    public AcLogItemClient() { }
}
