namespace CalleRio.Core.Models;

/// <summary>
/// Point-in-time observations from one completed Performance Doctor session.
/// A missing reading is null here, not a fabricated "normal" value.
/// </summary>
public sealed class PerformanceEvidence
{
    /// <summary>
    /// The length of the monitoring session the evidence covers.
    /// </summary>
    public required TimeSpan Duration { get; init; }
    /// <summary>
    /// CPU and GPU usage are percentages; null means no reading, never zero.
    /// </summary>
    public double? CpuAverage { get; init; }
    public double? CpuPeak { get; init; }
    public double? CpuHighestCorePeak { get; init; }
    public double? GpuAverage { get; init; }
    public double? GpuPeak { get; init; }

    /// <summary>Percentage of physical memory currently available (0-100). Null = unknown.</summary>
    public double? MemoryAvailablePercent { get; init; }

    /// <summary>True when paging activity is high. Null = unknown.</summary>
    public bool? PagingActivityHigh { get; init; }

    /// <summary>
    /// Used and total VRAM in bytes; either may be null.
    /// </summary>
    public long? VramUsedBytes { get; init; }
    public long? VramTotalBytes { get; init; }

    /// <summary>Storage activity percentage — a secondary reference, not a measure of storage health.</summary>
    public double? StorageActivityPercent { get; init; }

    /// <summary>
    /// Cached storage health from an earlier diagnosis. Null = no prior
    /// storage diagnosis available.
    /// </summary>
    public HealthStatus? CachedStorageStatus { get; init; }

    /// <summary>Related cached storage findings. Empty = no recent related diagnosis evidence.</summary>
    public IReadOnlyList<DiagnosticFinding> CachedStorageFindings { get; init; } = [];

    /// <summary>
    /// Current CPU temperature. Null = not available — never a guessed
    /// "safe" value. A false <see cref="CpuTemperatureDetected"/> means
    /// "not detected," not "CPU temperature is confirmed safe."
    /// </summary>
    public double? CpuTemperatureCelsius { get; init; }
    /// <summary>
    /// Read together with CpuTemperatureCelsius; false means no reading was taken.
    /// </summary>
    public bool CpuTemperatureDetected { get; init; }

    /// <summary>
    /// Reported maximum CPU clock speed. Null when unknown.
    /// </summary>
    public int? CpuMaxClockMHz { get; init; }

    /// <summary>
    /// Current CPU clock speed; may read lower than
    /// <see cref="CpuMaxClockMHz"/> under throttling. Null = unknown.
    /// </summary>
    public int? CpuCurrentClockMHz { get; init; }

    /// <summary>Primary display resolution/refresh — null when unknown.</summary>
    public int? DisplayWidth { get; init; }
    public int? DisplayHeight { get; init; }
    public int? DisplayRefreshHz { get; init; }
    /// <summary>
    /// Preferred refresh may differ from the current one, e.g. running at 60 Hz on a 144 Hz panel.
    /// </summary>
    public int? DisplayPreferredRefreshHz { get; init; }
    /// <summary>
    /// No initializer, so this takes the enum's default unless set.
    /// </summary>
    public DetectionMethod DisplayPreferredModeDetection { get; init; }

    /// <summary>
    /// Whether a Windows restart is pending. Null = unknown.
    /// </summary>
    public bool? WindowsRestartPending { get; init; }

    /// <summary>
    /// Whether the Windows Update service is disabled. Null = unknown.
    /// </summary>
    public bool? WindowsUpdateServiceDisabled { get; init; }

    /// <summary>Network adapter inventory.</summary>
    public IReadOnlyList<NetworkAdapterInfo> NetworkAdapters { get; init; } = [];
}

/// <summary>
/// Rules-based interpretation of one <see cref="PerformanceEvidence"/>
/// snapshot. This is not a confirmed root cause or a prediction.
/// </summary>
public sealed class PerformanceInterpretation
{
    /// <summary>
    /// The main limitation, followed by any lesser ones.
    /// </summary>
    public required PerformanceLimitation PrimaryLimitation { get; init; }
    public required IReadOnlyList<PerformanceLimitation> SecondaryLimitations { get; init; }
    public required ConfidenceLevel Confidence { get; init; }

    /// <summary>Plain-English reasons behind <see cref="PrimaryLimitation"/>.</summary>
    public required IReadOnlyList<string> Reasons { get; init; }

    /// <summary>
    /// The evidence this interpretation was derived from.
    /// </summary>
    public required PerformanceEvidence Observation { get; init; }
    public required IReadOnlyList<DiagnosticFinding> Findings { get; init; }

    /// <summary>Plain-English statements of what this device's evidence cannot confirm.</summary>
    public required IReadOnlyList<string> Unknowns { get; init; }

    /// <summary>Plain-English priority-ordered recommendations.</summary>
    public required IReadOnlyList<string> Recommendations { get; init; }

    public required DateTimeOffset EvaluatedAt { get; init; }
}
