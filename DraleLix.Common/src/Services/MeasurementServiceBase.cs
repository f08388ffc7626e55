/*
 * Abstract base that keeps the logger passed to its constructor and exposes it read-only through
 * Logger to derived services.
 */
using DraleLix.Common.Interfaces;
using Mango.Nop.Core.Loggers;

namespace DraleLix.Common.Services;

public abstract class MeasurementServiceBase<TLogger> : IMeasurementServiceBase
    where TLogger : Mango.Nop.Core.Loggers.ILogger
{
    private readonly TLogger _logger;

    protected MeasurementServiceBase(TLogger logger)
    {
        _logger = logger;
    }

    public TLogger Logger => _logger;
}
