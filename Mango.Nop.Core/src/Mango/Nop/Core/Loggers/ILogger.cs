using TaldeLix.Core.Loggers;

namespace Mango.Nop.Core.Loggers;

/// <summary>
/// The logger of this library and the apps built on it: the TaldeLix logger API.
/// </summary>
public interface ILogger : IAcLoggerBase
{
}

/// <summary>
/// A logger whose category is TCategory.
/// </summary>
public interface ILogger<TCategory> : ILogger
{
}
