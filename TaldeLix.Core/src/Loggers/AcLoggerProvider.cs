using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;

namespace TaldeLix.Core.Loggers;

/// <summary>
/// Minimalist ILoggerProvider implementation for any AcLoggerBase-derived logger.
/// Does NOT implement IExternalScopeProvider - to avoid IDisposable metadata at startup.
/// </summary>
/// <typeparam name="TLogger">Type of custom logger (must derive from AcLoggerBase)</typeparam>
public sealed class AcLoggerProvider<TLogger> : ILoggerProvider
    where TLogger : AcLoggerBase
{
    private readonly Func<string, TLogger> _loggerFactory;
    /// <summary>
    /// Keys are case-insensitive, so "App.Foo" and "app.foo" share one logger.
    /// </summary>
    private readonly ConcurrentDictionary<string, TLogger> _loggers = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Creates provider with custom logger factory.
    /// </summary>
    /// <param name="loggerFactory">Factory to create logger instances</param>
    /// <exception cref="ArgumentNullException"><paramref name="loggerFactory"/> is null</exception>
    public AcLoggerProvider(Func<string, TLogger> loggerFactory)
    {
        ArgumentNullException.ThrowIfNull(loggerFactory);
        _loggerFactory = loggerFactory;
    }

    /// <inheritdoc />
    public ILogger CreateLogger(string categoryName)
    {
        // Under contention GetOrAdd may call the factory more than once, but only one instance is
        // stored and returned.
        return _loggers.GetOrAdd(categoryName, _loggerFactory);
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // This only drops the cache. The cached loggers are not disposed.
        _loggers.Clear();
    }
}
