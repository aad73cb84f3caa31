namespace CalleRio.Core.Models;

/// <summary>
/// A point-in-time summary of a workload observation session, preserved for later
/// comparison. Only stable diagnostic summaries are persisted — no raw counter
/// streams and no Windows object identifiers.
/// </summary>
public sealed class PerformanceHistoryEntry
{
    /// <summary>
    /// Timestamp orders entries, and comparisons pair a previous entry with a current one.
    /// </summary>
    public required DateTimeOffset Timestamp { get; init; }
    public required TimeSpan DurationRequested { get; init; }
    public required PerformanceLimitation PrimaryLimitation { get; init; }
    public required ConfidenceLevel Confidence { get; init; }

    /// <summary>
    /// Metric fields stay null when the session could not observe them, so a missing reading is
    /// never stored as zero.
    /// </summary>
    public double? CpuAverage { get; init; }
    public double? CpuPeak { get; init; }
    public double? GpuAverage { get; init; }
    public double? GpuPeak { get; init; }
    public double? MemoryAvailablePercent { get; init; }
    public double? VramUsedPercent { get; init; }
    public double? StorageActivityPercent { get; init; }
}
