/*
 * Log writer that sends items to the hub at BaseUrl plus "/" plus LoggerHubName. The parameterless
 * constructor uses AppType.All and LogLevel.Debug.
 */
using TaldeLix.Core.Enums;
using TaldeLix.Core.Loggers;
using TaldeLix.Services.Loggers;

namespace DraleLix.Common.Loggers;

public class SignaRClientLogItemWriter : AcSignaRClientLogItemWriter, IAcLogWriterClientBase
{
    public SignaRClientLogItemWriter() : this(AppType.All, LogLevel.Debug) { }
    public SignaRClientLogItemWriter(AppType appType, LogLevel logLevel, string? categoryName = null) : base(DraleLixConstClient.BaseUrl + "/" + DraleLixConstClient.LoggerHubName, appType, logLevel, categoryName) { }
}
