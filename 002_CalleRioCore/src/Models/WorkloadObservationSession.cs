namespace CalleRio.Core.Models;

/// <summary>
/// The outcome of one read-only background workload observation run. CPU and GPU
/// utilization are exposed as the native Windows utilization observables they are,
/// not as derived clock speeds, VRAM usage, or a fabricated benchmark score.
/// </summary>
public sealed class WorkloadObservationSession
{
    public required string RunId { get; init; }
    public required DateTimeOffset StartedAt { get; init; }
    /// <summary>
    /// Null while the run has not completed; compare with State before trusting the metrics.
    /// </summary>
    public DateTimeOffset? CompletedAt { get; init; }
    public required TimeSpan DurationRequested { get; init; }
    public required WorkloadObservationState State { get; init; }

    /// <summary>
    /// Each observation is null when that metric could not be observed during the run.
    /// </summary>
    public PerformanceObservation? CpuUtilization { get; init; }
    public PerformanceObservation? GpuUtilization { get; init; }
    public PerformanceObservation? MemoryAvailable { get; init; }

    /// <summary>
    /// Display fields are nullable because resolution and refresh rate may not be readable.
    /// </summary>
    public int? DisplayWidth { get; init; }
    public int? DisplayHeight { get; init; }
    public int? DisplayRefreshHz { get; init; }

    public IReadOnlyList<DiagnosticFinding> Findings { get; init; } = Array.Empty<DiagnosticFinding>();
    /// <summary>
    /// ErrorMessage is set when the run failed; Findings still defaults to an empty list.
    /// </summary>
    public string? ErrorMessage { get; init; }
}
