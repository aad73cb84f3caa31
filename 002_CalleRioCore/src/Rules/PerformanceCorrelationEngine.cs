using CalleRio.Core.Models;

namespace CalleRio.Core.Rules;

/// <summary>
/// Interprets one Advanced Performance session's evidence. Pure rule evaluation only: the
/// workload verdict comes from <see cref="BottleneckDiagnosticRules"/>, and the Windows Update and
/// network findings from their own rule classes.
/// </summary>
public static class PerformanceCorrelationEngine
{
    /// <summary>
    /// Builds the interpretation from <paramref name="evidence"/>; <paramref name="now"/> stamps
    /// every finding and <see cref="PerformanceInterpretation.EvaluatedAt"/>.
    /// </summary>
    public static PerformanceInterpretation Evaluate(PerformanceEvidence evidence, DateTimeOffset now)
    {
        var bottleneck = BottleneckDiagnosticRules.Evaluate(new BottleneckWorkloadContext
        {
            Duration = evidence.Duration,
            CpuAverage = evidence.CpuAverage,
            CpuPeak = evidence.CpuPeak,
            HighestLogicalProcessorUtilization = evidence.CpuHighestCorePeak,
            GpuAverage = evidence.GpuAverage,
            GpuPeak = evidence.GpuPeak,
            MemoryAvailablePercent = evidence.MemoryAvailablePercent,
            PagingActivityHigh = evidence.PagingActivityHigh,
            VramUsedBytes = evidence.VramUsedBytes,
            VramTotalBytes = evidence.VramTotalBytes,
            StorageActivityPercent = evidence.StorageActivityPercent,
            CachedStorageStatus = evidence.CachedStorageStatus,
            CachedStorageFindings = evidence.CachedStorageFindings,
            CpuTemperatureCelsius = evidence.CpuTemperatureCelsius,
            CpuTemperatureDetected = evidence.CpuTemperatureDetected,
            CpuMaxClockMHz = evidence.CpuMaxClockMHz,
            CpuCurrentClockMHz = evidence.CpuCurrentClockMHz,
            DisplayWidth = evidence.DisplayWidth,
            DisplayHeight = evidence.DisplayHeight,
            DisplayRefreshHz = evidence.DisplayRefreshHz
        }, now);

        // The preferred refresh rate is not compared here: DisplayDiagnosticRules.EvaluateResolution
        // also needs the preferred width and height, which the evidence does not carry.
        var findings = bottleneck.Findings.ToList();
        findings.Add(WindowsUpdateDiagnosticRules.EvaluateStatus(evidence.WindowsUpdateServiceDisabled, evidence.WindowsRestartPending, now));
        findings.Add(NetworkDiagnosticRules.EvaluateAdapterPresence(evidence.NetworkAdapters, now));
        findings.AddRange(evidence.NetworkAdapters
            .Select((adapter, index) => NetworkDiagnosticRules.EvaluateLinkSpeed(adapter, index, now))
            .OfType<DiagnosticFinding>());

        return new PerformanceInterpretation
        {
            PrimaryLimitation = ToLimitation(bottleneck.PrimaryLimitation),
            SecondaryLimitations = bottleneck.SecondaryLimitations.Select(ToLimitation).ToList(),
            Confidence = bottleneck.Confidence,
            Reasons = bottleneck.Reasons,
            Observation = evidence,
            Findings = findings,
            Unknowns = bottleneck.Unknowns,
            // Same ordering and de-duplication as the bottleneck rules, extended to the added findings.
            Recommendations = findings
                .Where(f => f.Recommendation is not null)
                .Select(f => f.Recommendation!)
                .Distinct()
                .ToList(),
            EvaluatedAt = now
        };
    }

    private static PerformanceLimitation ToLimitation(BottleneckType type) => type switch
    {
        BottleneckType.None => PerformanceLimitation.None,
        BottleneckType.PossibleCpuLimited => PerformanceLimitation.PossibleCpuPressure,
        BottleneckType.PossibleGpuLimited => PerformanceLimitation.PossibleGpuPressure,
        BottleneckType.PossibleMemoryLimited => PerformanceLimitation.PossibleMemoryPressure,
        BottleneckType.PossibleVramPressure => PerformanceLimitation.PossibleVramPressure,
        BottleneckType.PossibleStorageLimited => PerformanceLimitation.PossibleStoragePressure,
        BottleneckType.PossibleThermalLimited => PerformanceLimitation.PossibleThermalLimitation,
        BottleneckType.Mixed => PerformanceLimitation.Mixed,
        _ => PerformanceLimitation.Unknown
    };
}
