/*
 * Writes log text to the console in a color chosen by its level, then sets the color back to
 * white. One static lock is shared by all instances, so the color change, the write and the reset
 * for one entry never interleave with another entry from this writer.
 */
using TaldeLix.Core.Enums;
using TaldeLix.Utils.Extensions;

namespace TaldeLix.Core.Loggers;

public class AcConsoleLogWriter : AcTextLogWriterBase, IAcConsoleLogWriter
{
    private static readonly object ForWriterLock = new();

    protected AcConsoleLogWriter() : this(default)
    {
        Initialize();
    }

    protected AcConsoleLogWriter(string? categoryName = null) : base(categoryName)
    {
        Initialize();
    }

    public AcConsoleLogWriter(AppType appType, LogLevel logLevel, string? categoryName = null) : base(appType, logLevel, categoryName)
    {
        Initialize();
    }

    private static void Initialize()
    {
        Console.ForegroundColor = ConsoleColor.White;
    }

    protected override void WriteText(string logText, LogLevel loglevel)
    {
        // Null or whitespace text is dropped before the lock is taken.
        if (logText.IsNullOrWhiteSpace()) return;

        lock (ForWriterLock)
        {
            switch (loglevel)
            {
                case < LogLevel.Debug:
                    Console.ForegroundColor = ConsoleColor.Gray;
                    Console.WriteLine(logText);
                    break;
                // Levels from Debug up to below Suggest print in the current color, which is
                // already white, and return without the reset.
                case < LogLevel.Suggest:
                    Console.WriteLine(logText);
                    return;
                case LogLevel.Suggest:
                    Console.ForegroundColor = ConsoleColor.Cyan;
                    Console.WriteLine(logText);
                    break;
                case LogLevel.Warning:
                    Console.ForegroundColor = ConsoleColor.Yellow;
                    Console.WriteLine(logText);
                    break;
                // Any other level, such as Error, prints in red with a line break before and after
                // the text.
                default:
                    var nl = Consts.AcEnv.NL;
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine(nl + logText + nl);
                    break;
            }

            Console.ForegroundColor = ConsoleColor.White;
        }
    }
}
