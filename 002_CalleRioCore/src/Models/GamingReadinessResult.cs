namespace CalleRio.Core.Models;

/// <summary>
/// Per-area hardware status and primary display facts used to evaluate
/// gaming readiness. This is readiness evidence, not a benchmark.
/// </summary>
public sealed class GamingHardwareProfile
{
    /// <summary>
    /// Each area status is null when that area was not evaluated, rather than assumed healthy.
    /// </summary>
    public HealthStatus? ProcessorStatus { get; init; }
    public HealthStatus? MemoryStatus { get; init; }
    public HealthStatus? StorageStatus { get; init; }
    public HealthStatus? GraphicsStatus { get; init; }
    public HealthStatus? DisplayStatus { get; init; }
    public HealthStatus? WindowsStatus { get; init; }
    public HealthStatus? NetworkStatus { get; init; }

    /// <summary>
    /// Primary display width/height (pixels) and refresh rate (Hz). Null
    /// when unknown.
    /// </summary>
    public int? DisplayWidth { get; init; }
    /// <summary>
    /// Together with DisplayWidth, e.g. 1920 by 1080 at 144 Hz.
    /// </summary>
    public int? DisplayHeight { get; init; }
    public int? DisplayRefreshHz { get; init; }
}

/// <summary>
/// Gaming readiness verdict with its reasons, supporting findings, unknowns and recommendations.
/// </summary>
public sealed class GamingReadinessResult
{
    public required GamingReadinessState OverallState { get; init; }

    /// <summary>Plain-English reasons matching <see cref="OverallState"/>.</summary>
    public required IReadOnlyList<string> Reasons { get; init; }

    /// <summary>
    /// The profile the verdict was reached from.
    /// </summary>
    public required GamingHardwareProfile HardwareProfile { get; init; }
    public required IReadOnlyList<DiagnosticFinding> RelevantFindings { get; init; }

    /// <summary>
    /// Things this device's data cannot confirm — explicit, so the UI can say
    /// so rather than implying certainty the evidence doesn't support.
    /// </summary>
    public required IReadOnlyList<string> Unknowns { get; init; }

    /// <summary>Plain-English recommended actions.</summary>
    public required IReadOnlyList<string> Recommendations { get; init; }

    /// <summary>
    /// When the evaluation ran, not when the underlying data was captured.
    /// </summary>
    public required DateTimeOffset EvaluatedAt { get; init; }
}
