/*
 * Checks how two performance history entries are compared into readable difference lines. Only
 * changes of at least one point between two measured values are reported.
 */
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Tests.Core;

public class PerformanceComparisonRulesTests
{
    private static readonly DateTimeOffset Now = new(2025, 6, 1, 12, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// Timestamp, requested duration and confidence are fixed, so only the limitation and the
    /// metric values affect the differences.
    /// </summary>
    private static PerformanceHistoryEntry Entry(PerformanceLimitation limitation, double? cpu, double? cpuPeak, double? gpu, double? gpuPeak, double? memory) => new()
    {
        Timestamp = Now,
        DurationRequested = TimeSpan.FromSeconds(30),
        PrimaryLimitation = limitation,
        Confidence = ConfidenceLevel.Possible,
        CpuAverage = cpu,
        CpuPeak = cpuPeak,
        GpuAverage = gpu,
        GpuPeak = gpuPeak,
        MemoryAvailablePercent = memory
    };

    [Fact]
    public void Only_changes_of_a_full_point_between_measured_values_are_listed()
    {
        // A CPU average of 40 to 40.9 is under a point and is dropped. A CPU peak of 80 to 81 and
        // a GPU average of 50 to 45.5 are listed. A GPU peak of null to 99 and memory of 30 to
        // null are dropped because one side is missing. The limitation change is named by its enum
        // values.
        var previous = Entry(PerformanceLimitation.None, cpu: 40, cpuPeak: 80, gpu: 50, gpuPeak: null, memory: 30);
        var current = Entry(PerformanceLimitation.PossibleGpuPressure, cpu: 40.9, cpuPeak: 81, gpu: 45.5, gpuPeak: 99, memory: null);

        Assert.Equal(
            [
                "CPU peak increased from 80% to 81%.",
                "GPU average decreased from 50% to 45.5%.",
                "Interpretation changed from None to PossibleGpuPressure."
            ],
            PerformanceComparisonRules.Compare(previous, current).Differences);

        // Identical entries produce the single no-difference line instead of an empty list.
        Assert.Equal(["No meaningful difference was measured between these two sessions."], PerformanceComparisonRules.Compare(previous, previous).Differences);
    }
}
