/*
 * Writes application log entries to rolling files through Serilog. The key/value context of each
 * call becomes a dictionary, which is logged as one structured property next to the message.
 */
using CalleRio.Core.Abstractions;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace CalleRio.Services.Logging;

/// <summary>
/// Serilog-backed <see cref="IAppLogger"/> writing rolling files under
/// <c>%LOCALAPPDATA%\CalleRio\logs</c>. Local only.
/// </summary>
public sealed class SerilogAppLogger : IAppLogger, IDisposable
{
    private readonly Logger _logger;

    public SerilogAppLogger()
    {
        var logDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "CalleRio", "logs");

        // At most three files are kept. A new file starts each day, or when the current one
        // reaches 5 × 1024 × 1024 = 5,242,880 bytes, and Serilog adds the date to the name between
        // "app-" and ".log". Entries below Information level are dropped.
        _logger = new LoggerConfiguration()
            .MinimumLevel.Information()
            .WriteTo.File(
                Path.Combine(logDirectory, "app-.log"),
                rollingInterval: RollingInterval.Day,
                retainedFileCountLimit: 3,
                fileSizeLimitBytes: 5 * 1024 * 1024,
                rollOnFileSizeLimit: true,
                outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}")
            .CreateLogger();
    }

    public void Info(string message, params (string Key, object? Value)[] context) =>
        _logger.Information("{Message} {@Context}", message, ToDictionary(context!));

    public void Warning(string message, params (string Key, object? Value)[] context) =>
        _logger.Warning("{Message} {@Context}", message, ToDictionary(context!));

    public void Error(Exception exception, string message, params (string Key, object? Value)[] context) =>
        _logger.Error(exception, "{Message} {@Context}", message, ToDictionary(context!));

    /// <summary>
    /// Later duplicates win: ("id", 1) followed by ("id", 2) logs id as 2. An empty context logs an
    /// empty dictionary.
    /// </summary>
    private static Dictionary<string, object?> ToDictionary((string Key, object? Value)[] context)
    {
        var dict = new Dictionary<string, object?>(context.Length);
        foreach (var (key, value) in context)
            dict[key] = value;
        return dict;
    }

    /// <summary>
    /// Disposing closes the underlying Serilog logger and its file sink.
    /// </summary>
    public void Dispose() => _logger.Dispose();
}
