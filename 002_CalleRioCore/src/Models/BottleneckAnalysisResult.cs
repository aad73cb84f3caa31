/*
 * Plain init-only records describing one bottleneck analysis run: the session carries its id,
 * timing, requested duration and state, and holds a result or an error message. The result gives
 * the overall verdict, primary and secondary limitations, confidence and explanations, plus the
 * workload context the measurements came from. Progress reports pair a stage with display text. No
 * behaviour lives here; every type only carries values.
 */
namespace CalleRio.Core.Models;

public sealed class BottleneckWorkloadContext
{
    public required TimeSpan Duration { get; init; }
    /// <summary>
    /// Each nullable measurement stays null when it was not sampled, so a consumer can tell an
    /// absent reading from a real zero.
    /// </summary>
    public double? CpuAverage { get; init; }
    public double? CpuPeak { get; init; }
    public double? HighestLogicalProcessorUtilization { get; init; }
    public double? GpuAverage { get; init; }
    public double? GpuPeak { get; init; }
    public double? MemoryAvailablePercent { get; init; }
    /// <summary>
    /// Three states: true, false, or null when paging was not assessed.
    /// </summary>
    public bool? PagingActivityHigh { get; init; }
    public long? VramUsedBytes { get; init; }
    public long? VramTotalBytes { get; init; }
    public double? StorageActivityPercent { get; init; }
    public HealthStatus? CachedStorageStatus { get; init; }
    /// <summary>
    /// Defaults to an empty list, so it is empty rather than null when not set.
    /// </summary>
    public IReadOnlyList<DiagnosticFinding> CachedStorageFindings { get; init; } = [];
    public double? CpuTemperatureCelsius { get; init; }
    public bool CpuTemperatureDetected { get; init; }
    public int? CpuMaxClockMHz { get; init; }
    public int? CpuCurrentClockMHz { get; init; }
    public int? DisplayWidth { get; init; }
    public int? DisplayHeight { get; init; }
    public int? DisplayRefreshHz { get; init; }
}

public sealed class BottleneckAnalysisResult
{
    public required BottleneckOverallState OverallState { get; init; }
    public required BottleneckType PrimaryLimitation { get; init; }
    public required IReadOnlyList<BottleneckType> SecondaryLimitations { get; init; }
    public required ConfidenceLevel Confidence { get; init; }
    public required IReadOnlyList<string> Reasons { get; init; }
    public required BottleneckWorkloadContext Context { get; init; }
    public required IReadOnlyList<DiagnosticFinding> Findings { get; init; }
    public required IReadOnlyList<string> Unknowns { get; init; }
    public required IReadOnlyList<string> Recommendations { get; init; }
    public required DateTimeOffset EvaluatedAt { get; init; }
}

public sealed class BottleneckAnalysisProgress
{
    public required BottleneckAnalysisStage Stage { get; init; }
    public required string Description { get; init; }
}

public sealed class BottleneckAnalysisSession
{
    public required string RunId { get; init; }
    public required DateTimeOffset StartedAt { get; init; }
    public DateTimeOffset? CompletedAt { get; init; }
    public required TimeSpan DurationRequested { get; init; }
    public required BottleneckAnalysisState State { get; init; }
    public BottleneckAnalysisResult? Result { get; init; }
    public string? ErrorMessage { get; init; }
}
