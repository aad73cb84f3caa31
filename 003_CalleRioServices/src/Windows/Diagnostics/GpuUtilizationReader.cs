using System.Diagnostics;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;

namespace CalleRio.Services.Windows.Diagnostics;

/// <summary>
/// Reads GPU 3D engine utilization by sampling the "GPU Engine" Windows
/// Performance Counter category — specifically the instances whose name
/// contains "engtype_3D". Per-process engine instances (one per
/// process/engine pair) are summed per sample before averaging across samples.
/// </summary>
public sealed class GpuUtilizationReader(IAppLogger logger)
{
    private const string EngineTypeFilter = "engtype_3D";

    /// <summary>Maximum GPU Engine 3D-engine instances to average over.</summary>
    private const int MaxInstancesSampled = 100;

    // "Utilization Percentage" counters return 0 on the first .NextValue() call
    // before any real sampling takes place - discard it as an unsampled
    // baseline read, and delay between every actual read so each subsequent
    // sample covers a real observation window.
    public async Task<SampledMetric?> TrySampleOverallUtilizationAsync(
        TimeSpan samplingDuration,
        CancellationToken cancellationToken = default,
        int? sampleCount = null)
    {
        // An explicit sample count overrides the duration-based default.
        var samples = sampleCount ?? Math.Max(4, (int)(samplingDuration.TotalSeconds / 2));
        var counters = new List<PerformanceCounter>();

        try
        {
            if (!PerformanceCounterCategory.Exists("GPU Engine"))
                return null;

            var category = new PerformanceCounterCategory("GPU Engine");
            // Capped at 100 instances; on busy systems extra 3D instances are left out of the sum.
            var instanceNames = category.GetInstanceNames()
                .Where(n => n.Contains(EngineTypeFilter, StringComparison.Ordinal))
                .Take(MaxInstancesSampled)
                .ToArray();

            if (instanceNames.Length == 0)
                return null;

            // A counter that fails to open is skipped so the rest can still be sampled.
            foreach (var instanceName in instanceNames)
            {
                try
                {
                    counters.Add(new PerformanceCounter("GPU Engine", "Utilization Percentage", instanceName, readOnly: true));
                }
                catch (Exception ex)
                {
                    logger.Warning("Could not open a GPU Engine performance counter instance.",
                        ("instance", instanceName),
                        ("error", ex.Message));
                }
            }

            if (counters.Count == 0)
                return null;

            // This baseline read is discarded; each later read covers the delay before it.
            foreach (var counter in counters)
                counter.NextValue();

            var interval = samplingDuration / samples;
            var readings = new List<double>();
            var stopwatch = Stopwatch.StartNew();

            for (var i = 0; i < samples; i++)
            {
                await Task.Delay(interval, cancellationToken).ConfigureAwait(false);

                // One instance exists per process and engine pair, so the sum can exceed 100 and
                // is clamped to a 0-100 value.
                var totalForSample = counters.Sum(c => c.NextValue());
                readings.Add(Math.Clamp(totalForSample, 0f, 100f));
            }

            // samples is at least 1 here only if sampleCount is positive; Average and Max throw on
            // an empty list, which the general catch turns into null.
            return new SampledMetric
            {
                Average = readings.Average(),
                // Peak is the max of the already-clamped 0-100 readings.
                Peak = readings.Max(),
                SampleCount = readings.Count,
                Duration = stopwatch.Elapsed,
            };
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            logger.Warning("Could not read GPU utilization.", ("error", ex.Message));
            return null;
        }
        finally
        {
            // Every opened counter is disposed on every exit path, including the early returns.
            foreach (var counter in counters)
                counter.Dispose();
        }
    }
}
