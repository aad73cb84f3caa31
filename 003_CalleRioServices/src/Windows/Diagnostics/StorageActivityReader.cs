using System.Diagnostics;
using System.Runtime.Versioning;
using CalleRio.Core.Abstractions;

namespace CalleRio.Services.Windows.Diagnostics;

/// <summary>
/// Samples Windows' physical-disk busy counter over a short window to classify drive activity.
/// Backed by the <c>PhysicalDisk</c> performance-counter category (<c>% Disk Time</c>,
/// <c>_Total</c> instance) — an aggregate of every physical disk's busy ratio,
/// with no raw device handle and no admin elevation required.
/// </summary>
/// <remarks>
/// The counter is the <c>_Total</c> aggregate, so the returned reading is the same value
/// for every <see cref="Core.Models.PhysicalDiskInfo"/> record.
/// </remarks>
[SupportedOSPlatform("windows")]
public sealed class StorageActivityReader
{
    private readonly IAppLogger _logger;

    /// <summary>Initializes the reader.</summary>
    public StorageActivityReader(IAppLogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Samples the <c>PhysicalDisk</c> <c>% Disk Time</c> counter <paramref name="sampleCount"/>
    /// times across <paramref name="samplingDuration"/>, returning the average busy percentage
    /// with negative samples clamped to <c>0</c>. Returns <c>null</c> when the category is absent or a
    /// read raises a non-cancellation exception — never fabricates a value. Throws
    /// <see cref="OperationCanceledException"/> when the <paramref name="cancellationToken"/> is signalled.
    /// </summary>
    public async Task<double?> TrySampleAverageActivityAsync(TimeSpan samplingDuration, CancellationToken cancellationToken = default, int? sampleCount = null)
    {
        // Without an explicit sampleCount, one sample per two seconds of the window is taken,
        // with a minimum of four samples.
        var samples = sampleCount ?? Math.Max(4, (int)(samplingDuration.TotalSeconds / 2));

        try
        {
            if (!PerformanceCounterCategory.Exists("PhysicalDisk"))
            {
                return null;
            }

            using var counter = new PerformanceCounter("PhysicalDisk", "% Disk Time", "_Total", readOnly: true);

            // First NextValue() call primes the counter (always returns 0). Subsequent calls yield
            // the average busy ratio across the interval elapsed since the previous call.
            counter.NextValue();

            // Example: a 10 s window gives max(4, 5) = 5 samples, 2 s apart. A 4 s window gives
            // max(4, 2) = 4 samples, 1 s apart. An explicit sampleCount of zero or less is not
            // guarded here.
            var interval = samplingDuration / samples;
            var readings = new List<double>();
            for (int i = 0; i < samples; i++)
            {
                // Cancellation surfaces here as OperationCanceledException and is rethrown below
                // instead of being logged as a sampling failure.
                await Task.Delay(interval, cancellationToken).ConfigureAwait(false);
                // Negative readings are clamped to 0 before averaging, so they cannot pull the
                // average below zero. The value is not capped at 100.
                var sample = Math.Max(0f, counter.NextValue());
                readings.Add(sample);
            }

            return readings.Average();
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Any other failure, such as a counter that cannot be opened or read, yields null
            // rather than a partial average.
            _logger.Warning("Could not sample storage activity.", ("error", ex.Message));
            return null;
        }
    }
}
