/*
 * Loggers that forward a category name and log writers to AcLoggerBase; the generic form takes its
 * category from its type argument.
 */
using TaldeLix.Core.Enums;
using TaldeLix.Core.Loggers;

namespace Mango.Nop.Core.Loggers;

public class Logger<TCategory> : Logger, ILogger<TCategory>
{
    /// <summary>
    /// Logger&lt;MgLoginModelResponse&gt; gets the category "MgLoginModelResponse", the simple type
    /// name without namespace.
    /// </summary>
    public Logger(params IAcLogWriterBase[] logWriters) : base(typeof(TCategory).Name, logWriters)
    {
    }

    public Logger(AppType appType, LogLevel logLevel, params IAcLogWriterBase[] logWriters) : base(appType, logLevel, typeof(TCategory).Name, logWriters)
    {
    } 
}

public class Logger : AcLoggerBase, ILogger
{
    /// <summary>
    /// Chains to the string overload with a null category.
    /// </summary>
    public Logger(params IAcLogWriterBase[] logWriters) : this(null, logWriters)
    {
    }

    public Logger(string categoryName) : base(categoryName)
    {
    }

    public Logger(string categoryName, params IAcLogWriterBase[] logWriters) : base(categoryName, logWriters)
    {
    }

    public Logger(AppType appType, LogLevel logLevel, string categoryName, params IAcLogWriterBase[] logWriters) : base(appType, logLevel, categoryName, logWriters)
    {
    }
}
