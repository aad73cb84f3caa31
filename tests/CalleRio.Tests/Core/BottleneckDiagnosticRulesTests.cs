/*
 * Tests how BottleneckDiagnosticRules.Evaluate names the primary and secondary limitations, the
 * confidence and the overall state of a sampled workload. Each test changes one or two signals on
 * top of a shared baseline: a 30-second window with 50% memory available and cached storage status
 * Attention.
 */
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Tests.Core;

public class BottleneckDiagnosticRulesTests
{
    /// <summary>
    /// A fixed moment keeps the evaluation and the finding timestamps built here repeatable.
    /// </summary>
    private static readonly DateTimeOffset Now = new(2025, 6, 1, 12, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// Peak is set equal to average for both CPU and GPU. The temperature counts as detected only
    /// when one is given, and any cached storage findings are passed in through the params array.
    /// </summary>
    private static BottleneckAnalysisResult Evaluate(double? cpu, double? gpu, double memoryAvailable = 50, bool? paging = null,
        double? cpuTemperature = null, double? storageActivity = null, params DiagnosticFinding[] cachedStorage) =>
        BottleneckDiagnosticRules.Evaluate(new BottleneckWorkloadContext
        {
            Duration = TimeSpan.FromSeconds(30),
            CpuAverage = cpu,
            CpuPeak = cpu,
            GpuAverage = gpu,
            GpuPeak = gpu,
            MemoryAvailablePercent = memoryAvailable,
            PagingActivityHigh = paging,
            CpuTemperatureCelsius = cpuTemperature,
            CpuTemperatureDetected = cpuTemperature is not null,
            StorageActivityPercent = storageActivity,
            CachedStorageStatus = HealthStatus.Attention,
            CachedStorageFindings = cachedStorage
        }, Now);

    [Fact]
    public void Busy_gpu_alone_is_gpu_limited_both_busy_is_mixed_and_no_samples_is_unknown()
    {
        // The GPU alone at 95 with the CPU at 40 gives a single GPU limitation at Possible
        // confidence.
        var gpu = Evaluate(cpu: 40, gpu: 95);
        Assert.Equal((BottleneckType.PossibleGpuLimited, ConfidenceLevel.Possible, BottleneckOverallState.PossibleLimitation),
            (gpu.PrimaryLimitation, gpu.Confidence, gpu.OverallState));

        // With both at 90 the primary is Mixed, and both causes are listed as secondary, CPU
        // first.
        var both = Evaluate(cpu: 90, gpu: 90);
        Assert.Equal(BottleneckType.Mixed, both.PrimaryLimitation);
        Assert.Equal([BottleneckType.PossibleCpuLimited, BottleneckType.PossibleGpuLimited], both.SecondaryLimitations);

        // Both at 89 show no limitation, so 90 is where a unit starts to count as busy here.
        var idle = Evaluate(cpu: 89, gpu: 89);
        Assert.Equal((BottleneckType.None, BottleneckOverallState.NoClearLimitation), (idle.PrimaryLimitation, idle.OverallState));

        // Without any CPU or GPU samples, both the limitation and the overall state are Unknown.
        var unsampled = Evaluate(cpu: null, gpu: null);
        Assert.Equal((BottleneckType.Unknown, BottleneckOverallState.Unknown), (unsampled.PrimaryLimitation, unsampled.OverallState));
    }

    [Fact]
    public void Low_memory_is_likely_only_when_paging_was_high()
    {
        // 8% available memory with high paging is Likely memory-limited. With paging false or
        // unmeasured it drops to Possible, and the unmeasured case also adds a note to Unknowns.
        var paging = Evaluate(cpu: 40, gpu: 40, memoryAvailable: 8, paging: true);
        Assert.Equal((BottleneckType.PossibleMemoryLimited, ConfidenceLevel.Likely), (paging.PrimaryLimitation, paging.Confidence));

        Assert.Equal(ConfidenceLevel.Possible, Evaluate(cpu: 40, gpu: 40, memoryAvailable: 8, paging: false).Confidence);
        var unmeasuredPaging = Evaluate(cpu: 40, gpu: 40, memoryAvailable: 8, paging: null);
        Assert.Equal(ConfidenceLevel.Possible, unmeasuredPaging.Confidence);
        Assert.Contains(unmeasuredPaging.Unknowns, u => u.StartsWith("Paging activity could not be measured"));

        // 10% available memory is not low even with high paging, so the limit lies below 10%.
        Assert.Equal(BottleneckType.None, Evaluate(cpu: 40, gpu: 40, memoryAvailable: 10, paging: true).PrimaryLimitation);
    }

    [Fact]
    public void Hot_busy_cpu_counts_once_as_thermal_instead_of_cpu_limited()
    {
        // A CPU at 95 running at 85°C is reported once, as thermal at Likely, and not also as
        // CPU-limited.
        var hot = Evaluate(cpu: 95, gpu: 40, cpuTemperature: 85);
        Assert.Equal((BottleneckType.PossibleThermalLimited, ConfidenceLevel.Likely), (hot.PrimaryLimitation, hot.Confidence));
        Assert.Empty(hot.SecondaryLimitations);

        // At 90°C a CPU at 80 is enough for thermal. At 84°C the heat is not counted and the CPU
        // limit shows instead, and a CPU at 79 is not busy enough even at 95°C.
        Assert.Equal(BottleneckType.PossibleThermalLimited, Evaluate(cpu: 80, gpu: 40, cpuTemperature: 90).PrimaryLimitation);
        Assert.Equal(BottleneckType.PossibleCpuLimited, Evaluate(cpu: 95, gpu: 40, cpuTemperature: 84).PrimaryLimitation);
        Assert.Equal(BottleneckType.None, Evaluate(cpu: 79, gpu: 40, cpuTemperature: 95).PrimaryLimitation);
    }

    [Fact]
    public void High_storage_activity_is_storage_limited_only_with_a_known_storage_problem()
    {
        // Builds a cached storage finding whose severity the case chooses.
        DiagnosticFinding Cached(FindingSeverity severity) => new()
        {
            FindingId = "storage-1-health",
            Category = DiagnosticCategory.Storage,
            Title = "Storage Health — Disk",
            Description = "The drive is reporting a problem.",
            Evidence = "e",
            Confidence = ConfidenceLevel.Likely,
            Severity = severity,
            Timestamp = Now,
            Source = "test"
        };

        // 60% activity with no cached storage finding is not enough. With an Attention finding,
        // 49% stays below the limit and 50% reaches it.
        Assert.Equal(BottleneckType.None, Evaluate(cpu: 40, gpu: 40, storageActivity: 60).PrimaryLimitation);
        Assert.Equal(BottleneckType.None, Evaluate(cpu: 40, gpu: 40, storageActivity: 49, cachedStorage: Cached(FindingSeverity.Attention)).PrimaryLimitation);
        Assert.Equal(BottleneckType.PossibleStorageLimited, Evaluate(cpu: 40, gpu: 40, storageActivity: 50, cachedStorage: Cached(FindingSeverity.Attention)).PrimaryLimitation);

        // A Critical cached finding also counts, and the result must not say that no storage issue
        // was found.
        var unhealthy = Evaluate(cpu: 40, gpu: 40, storageActivity: 60, cachedStorage: Cached(FindingSeverity.Critical));
        Assert.DoesNotContain(unhealthy.Findings, f => f.Evidence.Contains("No storage health or performance issue was found"));
        Assert.Equal(BottleneckType.PossibleStorageLimited, unhealthy.PrimaryLimitation);
    }
}
