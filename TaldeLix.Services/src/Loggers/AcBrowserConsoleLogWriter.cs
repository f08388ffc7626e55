/*
 * Sends log text to the browser console over JS interop, mapping each log level to a console
 * function name.
 */
using TaldeLix.Core.Enums;
using TaldeLix.Core.Loggers;
using Microsoft.JSInterop;

namespace TaldeLix.Services.Loggers;

public class AcBrowserConsoleLogWriter : AcTextLogWriterBase
{
    protected readonly IJSRuntime JsRuntime;

    /// <summary>
    /// Trace through Suggest all go to console.info; Warning and Exception get console.warn and
    /// console.error.
    /// </summary>
    protected readonly Dictionary<LogLevel, string> InvokeConsoleNames = new()
    {
        { LogLevel.Trace, "console.info" },
        { LogLevel.Debug, "console.info" },
        { LogLevel.Info, "console.info" },
        { LogLevel.Notify, "console.info" },
        { LogLevel.Suggest, "console.info" },
        { LogLevel.Warning, "console.warn" },
        { LogLevel.Exception, "console.error" },
    };

    protected AcBrowserConsoleLogWriter(IJSRuntime jsRuntime, AppType appType = AppType.Desktop, LogLevel logLevel = LogLevel.Notify) : base(appType, logLevel)
    {
        JsRuntime = jsRuntime;
    }

    protected override void WriteText(string logText, LogLevel logLevel)
    {
        // The interop task is not awaited, so WriteText returns before the console call completes.
        JsRuntime.InvokeVoidAsync(InvokeConsoleNames[logLevel], logText);
    }
}
