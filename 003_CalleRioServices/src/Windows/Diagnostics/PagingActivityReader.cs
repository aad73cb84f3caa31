using System.Diagnostics;
using System.Runtime.Versioning;
using CalleRio.Core.Abstractions;

namespace CalleRio.Services.Windows.Diagnostics;

/// <summary>
/// Samples Windows' <c>Memory</c> <c>Pages/sec</c> counter (hard page faults resolved from disk)
/// over a window to tell whether the system paged heavily.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class PagingActivityReader
{
    /// <summary>
    /// An average above this many pages per second over the window counts as high paging.
    /// </summary>
    private const double HighPagesPerSecond = 1000.0;

    private readonly IAppLogger _logger;

    public PagingActivityReader(IAppLogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// True when the average paging rate across <paramref name="duration"/> is high, false when it
    /// is not, and null when the counter is absent or cannot be read. Throws
    /// <see cref="OperationCanceledException"/> when <paramref name="cancellationToken"/> is signalled.
    /// </summary>
    public async Task<bool?> TryDetectHighPagingAsync(TimeSpan duration, CancellationToken cancellationToken = default)
    {
        // One sample per two seconds of the window, with a minimum of four samples.
        var samples = Math.Max(4, (int)(duration.TotalSeconds / 2));

        try
        {
            if (!PerformanceCounterCategory.Exists("Memory"))
            {
                return null;
            }

            using var counter = new PerformanceCounter("Memory", "Pages/sec", string.Empty, readOnly: true);

            // The first NextValue() call primes the counter.
            counter.NextValue();

            var interval = duration / samples;
            var readings = new List<double>();
            for (int i = 0; i < samples; i++)
            {
                await Task.Delay(interval, cancellationToken).ConfigureAwait(false);
                readings.Add(Math.Max(0f, counter.NextValue()));
            }

            return readings.Average() > HighPagesPerSecond;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            _logger.Warning("Could not sample paging activity.", ("error", ex.Message));
            return null;
        }
    }
}
