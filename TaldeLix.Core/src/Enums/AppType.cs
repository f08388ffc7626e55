namespace TaldeLix.Core.Enums;

/// <summary>
/// The kind of application that writes a log entry; the first letter is printed in log lines.
/// </summary>
public enum AppType : byte
{
    Server = 0,
    Client = 1,
    Desktop = 2,
    All = 255,
}
