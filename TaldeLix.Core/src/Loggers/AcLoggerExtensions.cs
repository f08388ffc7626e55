using Microsoft.Extensions.Logging;

namespace TaldeLix.Core.Loggers;

/// <summary>
/// Extension methods for using AcLoggerBase-derived logger with LoggingBuilder.
/// </summary>
public static class AcLoggerExtensions
{
    /// <summary>
    /// Adds AcLoggerBase-derived logger only.
    /// </summary>
    /// <typeparam name="TLogger">Type of custom logger</typeparam>
    /// <param name="builder">LoggingBuilder instance</param>
    /// <param name="loggerFactory">Factory to create logger instances</param>
    /// <returns>The builder (for chaining)</returns>
    public static ILoggingBuilder AddAcLogger<TLogger>(
        this ILoggingBuilder builder,
        Func<string, TLogger> loggerFactory)
        where TLogger : AcLoggerBase
    {
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentNullException.ThrowIfNull(loggerFactory);

        // Added next to any existing providers, so each message can reach those providers as well.
        builder.AddProvider(new AcLoggerProvider<TLogger>(loggerFactory));
        return builder;
    }

    /// <summary>
    /// Clears default ILoggers and sets ONLY AcLoggerBase-derived logger.
    /// Possible for performance optimization (eliminates wrapping overhead).
    /// </summary>
    /// <typeparam name="TLogger">Type of custom logger</typeparam>
    /// <param name="builder">LoggingBuilder instance</param>
    /// <param name="loggerFactory">Factory to create logger instances</param>
    /// <returns>The builder (for chaining)</returns>
    public static ILoggingBuilder UseOnlyAcLogger<TLogger>(
        this ILoggingBuilder builder,
        Func<string, TLogger> loggerFactory)
        where TLogger : AcLoggerBase
    {
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentNullException.ThrowIfNull(loggerFactory);

        // Providers must be cleared before adding this one. Clearing afterwards would remove it as
        // well.
        builder.ClearProviders();
        builder.AddProvider(new AcLoggerProvider<TLogger>(loggerFactory));
        return builder;
    }
}
