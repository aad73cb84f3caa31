/*
 * Compares two performance history entries metric by metric and builds a list of readable
 * difference sentences. Compare sends seven paired percentages through AddDelta, then notes any
 * change in primary limitation. If nothing was added, it falls back to a single no-difference
 * sentence, so the returned list is never empty.
 */
using CalleRio.Core.Models;

namespace CalleRio.Core.Rules;

/// <summary>
/// Safe comparison between two workload sessions. Performance comparison only — never a benchmark claim.
/// </summary>
public static class PerformanceComparisonRules
{
    /// <summary>
    /// Deltas are in percentage points. A move from 40% to 40.8% is ignored, while 40% to 41% is
    /// reported.
    /// </summary>
    private const double MinimumNoticeableDeltaPercent = 1;

    public static PerformanceComparisonResult Compare(PerformanceHistoryEntry previous, PerformanceHistoryEntry current)
    {
        var differences = new List<string>();

        AddDelta(differences, "CPU average", previous.CpuAverage, current.CpuAverage);
        AddDelta(differences, "CPU peak", previous.CpuPeak, current.CpuPeak);
        AddDelta(differences, "GPU average", previous.GpuAverage, current.GpuAverage);
        AddDelta(differences, "GPU peak", previous.GpuPeak, current.GpuPeak);
        AddDelta(differences, "Available memory", previous.MemoryAvailablePercent, current.MemoryAvailablePercent);
        AddDelta(differences, "VRAM usage", previous.VramUsedPercent, current.VramUsedPercent);
        AddDelta(differences, "Storage activity", previous.StorageActivityPercent, current.StorageActivityPercent);

        // Any change in the primary limitation is reported, including one to or from a
        // no-limitation value.
        if (previous.PrimaryLimitation != current.PrimaryLimitation)
        {
            differences.Add($"Interpretation changed from {previous.PrimaryLimitation} to {current.PrimaryLimitation}.");
        }

        if (differences.Count == 0)
        {
            differences.Add("No meaningful difference was measured between these two sessions.");
        }

        return new PerformanceComparisonResult
        {
            Previous = previous,
            Current = current,
            Differences = differences
        };
    }

    /// <summary>
    /// A metric missing from either entry is skipped silently. Example: previous 62.34 and current
    /// 55.0 give a delta of -7.34, reported as "decreased from 62.3% to 55%".
    /// </summary>
    private static void AddDelta(List<string> differences, string label, double? previous, double? current)
    {
        if (previous is null || current is null) return;

        double delta = current.Value - previous.Value;
        if (Math.Abs(delta) < MinimumNoticeableDeltaPercent) return;

        string direction = delta > 0 ? "increased" : "decreased";
        differences.Add($"{label} {direction} from {previous.Value:0.#}% to {current.Value:0.#}%.");
    }
}
