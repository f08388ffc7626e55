/*
 * Concrete sealed subclass of AcLoggerBase that adds only a public parameterless constructor.
 */
using TaldeLix.Core.Enums;
using TaldeLix.Core.Loggers;

namespace TaldeLix.Core.Server.Loggers;

public sealed class AcGlobalLoggerBase : AcLoggerBase
{
    public AcGlobalLoggerBase()
    { }
}
