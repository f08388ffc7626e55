/*
 * Tests for the logging stack that send every written line into MemoryLogWriter's static queue.
 * Because that queue is shared by all tests and loggers in the process, each test tags its
 * messages with a fresh Guid marker and reads back only the lines that contain it. The tests cover
 * a constructed logger, GlobalLogger, a writer called directly and the
 * Microsoft.Extensions.Logging ILogger surface. Each asserts that only messages at or above the
 * writer's level are kept.
 */
using System.Collections.Concurrent;
using TaldeLix.Core.Enums;
using TaldeLix.Core.Loggers;
using TaldeLix.Core.Server.Loggers;

namespace TaldeLix.Core.Tests;

/// <summary>
/// The writer named in appsettings.json; it keeps every line it is given.
/// </summary>
public class MemoryLogWriter : AcTextLogWriterBase
{
    public static readonly ConcurrentQueue<string> Lines = new();

    public MemoryLogWriter(string? categoryName) : base(categoryName) { }
    public MemoryLogWriter(AppType appType, LogLevel logLevel, string? categoryName = null) : base(appType, logLevel, categoryName) { }

    /// <summary>
    /// Only the formatted text is kept and the level argument is ignored, so tests find the level
    /// inside the text itself.
    /// </summary>
    protected override void WriteText(string logText, LogLevel loglevel) => Lines.Enqueue(logText);

    public static string[] Containing(string marker) => Lines.Where(x => x.Contains(marker)).ToArray();
}

public class TestLogger : AcLoggerBase
{
    /// <summary>
    /// No level or app type is passed here; the test below asserts the logger ends up at Info for
    /// Server anyway.
    /// </summary>
    public TestLogger() : base("Tests") { }
}

public class LoggerTests
{
    private static void WriteAll(Action<string, string> write, string marker)
    {
        // Levels in ascending order; each name is also the name of the logger method called by
        // reflection.
        foreach (var level in new[] { "Detail", "Debug", "Info", "Suggest", "Warning", "Error" })
            write(level, $"{marker}-{level}");
    }

    [Fact]
    public void Configured_logger_writes_only_at_and_above_writer_level()
    {
        var logger = new TestLogger();
        var marker = Guid.NewGuid().ToString();

        // Error takes one more argument than the other levels, so it gets four values; "caller" is
        // passed explicitly and shows up in the "[Tests->caller]" segment.
        WriteAll((level, text) => typeof(TestLogger).GetMethod(level)!.Invoke(logger, level == "Error" ? [text, null, null, "caller"] : [text, null, "caller"]), marker);

        Assert.Equal((LogLevel.Info, AppType.Server), (logger.LogLevel, logger.AppType));
        var lines = MemoryLogWriter.Containing(marker);
        // The logger itself is at Info, yet only Warning and Error lines reach the writer, so the
        // writer's Warning level filters further.
        Assert.Equal(2, lines.Length);
        Assert.Contains("[S] [Warning]", lines[0]);
        Assert.Contains("[Tests->caller]", lines[0]);
        Assert.Contains($"{marker}-Error", lines[1]);
    }

    [Fact]
    public void Global_logger_writes_only_at_and_above_writer_level()
    {
        var marker = Guid.NewGuid().ToString();

        GlobalLogger.Debug(marker + "-Debug");
        GlobalLogger.Info(marker + "-Info");
        GlobalLogger.Warning(marker + "-Warning");
        GlobalLogger.Error(marker + "-Error", new InvalidOperationException("boom"));

        var lines = MemoryLogWriter.Containing(marker);
        // Debug and Info are dropped; Warning and Error are kept.
        Assert.Equal(2, lines.Length);
        Assert.Contains("[GLOBAL_LOGGER->", lines[0]);
        // The exception's type name appears upper-cased in brackets.
        Assert.Contains("[INVALIDOPERATIONEXCEPTION]", lines[1]);
    }

    [Fact]
    public void Writer_built_from_settings_finds_its_entry_by_type_name()
    {
        var writer = new MemoryLogWriter("Direct");
        var marker = Guid.NewGuid().ToString();

        writer.Info(marker + "-Info");
        writer.Warning(marker + "-Warning");

        // The Warning level comes from the settings entry found by this writer's type name, so the
        // Info line is dropped.
        Assert.Equal(LogLevel.Warning, ((IAcLogWriterBase)writer).LogLevel);
        Assert.Single(MemoryLogWriter.Containing(marker));
    }

    [Fact]
    public void Ms_logger_calls_map_to_the_project_levels()
    {
        Microsoft.Extensions.Logging.ILogger logger = new TestLogger();
        var marker = Guid.NewGuid().ToString();

        Microsoft.Extensions.Logging.LoggerExtensions.LogInformation(logger, marker + "-Information");
        Microsoft.Extensions.Logging.LoggerExtensions.LogCritical(logger, marker + "-Critical");

        // Information is enabled but Debug is not; the Information line is still dropped by the
        // Warning writer, while Critical is written tagged "[CRITICAL]".
        Assert.True(logger.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information));
        Assert.False(logger.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Debug));
        Assert.Contains("[CRITICAL]", Assert.Single(MemoryLogWriter.Containing(marker)));
    }
}
