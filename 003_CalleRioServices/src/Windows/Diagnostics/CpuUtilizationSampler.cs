using System.Diagnostics;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;

namespace CalleRio.Services.Windows.Diagnostics;

/// <summary>
/// Samples CPU utilization over a short window using the PDH counter
/// "Processor Information" → "% Processor Utility".
/// </summary>
public sealed class CpuUtilizationSampler
{
    private readonly IAppLogger m_logger;

    public CpuUtilizationSampler(IAppLogger logger)
    {
        m_logger = logger;
    }

    /// <summary>
    /// Samples total CPU utilization over roughly <paramref name="samplingDuration"/>,
    /// taking several equally spaced readings. Returns null if the
    /// counter cannot be opened or read; cancellation is rethrown.
    /// </summary>
    public async Task<SampledMetric?> TrySampleAsync(
        TimeSpan samplingDuration,
        CancellationToken cancellationToken = default,
        int? sampleCount = null)
    {
        // With no explicit count, the window is split into one reading per two seconds, never
        // fewer than four; a 2 s window gives 4 readings, a 20 s window gives 10.
        var samples = sampleCount ?? Math.Max(4, (int) (samplingDuration.TotalSeconds / 2));

        try
        {
            using var counter = new PerformanceCounter("Processor Information", "% Processor Utility", "_Total", readOnly: true);

            // The first read after opening a counter always returns 0 — discard it.
            counter.NextValue();

            // Each delay is an equal slice of the window, so 2 s over 4 samples waits 500 ms
            // between reads; the reported Duration is measured, not this sum.
            var interval = samplingDuration / samples;
            var readings = new List<double>();
            var stopwatch = Stopwatch.StartNew();

            for (var i = 0; i < samples; i++)
            {
                await Task.Delay(interval, cancellationToken).ConfigureAwait(false);
                // The utility counter can report above 100 on boosted cores, so readings are
                // clamped to 0–100 before averaging and taking the peak.
                readings.Add(Math.Clamp(counter.NextValue(), 0f, 100f));
            }

            // The loop always runs at least once unless sampleCount is zero or negative, in which
            // case Average throws, is caught below and yields null.
            return new SampledMetric
            {
                Average = readings.Average(),
                Peak = readings.Max(),
                SampleCount = readings.Count,
                Duration = stopwatch.Elapsed
            };
        }
        catch (OperationCanceledException)
        {
            // Cancellation must reach the caller rather than be reported as an unreadable counter.
            throw;
        }
        catch (Exception ex)
        {
            m_logger.Warning("Could not sample CPU utilization.", ("error", ex.Message));
            return null;
        }
    }

    /// <summary>
    /// Samples every logical core's "% Processor Utility" simultaneously and returns the single
    /// highest per-core reading observed over the window. An overall average can look moderate
    /// even when one core is pegged, which total-CPU utilization alone misses.
    /// Returns null if counters cannot be read; cancellation is rethrown.
    /// </summary>
    public async Task<double?> TrySamplePerCorePeakAsync(
        TimeSpan samplingDuration,
        CancellationToken cancellationToken = default,
        int? sampleCount = null)
    {
        // Same default as the total sampler: one reading per two seconds, minimum four.
        var samples = sampleCount ?? Math.Max(4, (int) (samplingDuration.TotalSeconds / 2));

        // Declared outside the try so the finally block can dispose every counter opened, even
        // when sampling fails or is cancelled partway.
        var counters = new List<PerformanceCounter>();

        try
        {
            if (!PerformanceCounterCategory.Exists("Processor Information"))
            {
                return null;
            }

            var instanceNames = new PerformanceCounterCategory("Processor Information").GetInstanceNames();
            // The aggregate instance is excluded so the peak reflects a single core, not the
            // machine-wide figure.
            var coreInstances = instanceNames.Where(n => !string.Equals(n, "_Total", StringComparison.OrdinalIgnoreCase)).ToArray();
            if (coreInstances.Length == 0)
            {
                return null;
            }

            foreach (var instance in coreInstances)
            {
                try
                {
                    // One failing instance is logged and skipped; sampling continues with the
                    // counters that did open.
                    counters.Add(new PerformanceCounter("Processor Information", "% Processor Utility", instance, readOnly: true));
                }
                catch (Exception ex)
                {
                    m_logger.Warning("Could not open a per-core CPU counter instance.", ("instance", instance), ("error", ex.Message));
                }
            }

            if (counters.Count == 0)
            {
                return null;
            }

            // The first read after opening a counter is always zero — discard it for every counter.
            foreach (var counter in counters)
            {
                counter.NextValue();
            }

            var interval = samplingDuration / samples;
            // Starts at zero, so the result is never negative and stays 0 if every clamped reading
            // is zero.
            double peak = 0;

            for (var i = 0; i < samples; i++)
            {
                await Task.Delay(interval, cancellationToken).ConfigureAwait(false);
                foreach (var counter in counters)
                {
                    // All cores are read after the same delay, so the peak compares cores at the
                    // same moments.
                    peak = Math.Max(peak, Math.Clamp(counter.NextValue(), 0f, 100f));
                }
            }

            return peak;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            m_logger.Warning("Could not sample per-core CPU utilization.", ("error", ex.Message));
            return null;
        }
        finally
        {
            foreach (var counter in counters)
            {
                counter.Dispose();
            }
        }
    }
}
