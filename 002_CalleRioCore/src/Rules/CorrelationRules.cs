/*
 * Turns a pair of CPU and GPU utilization observations into an optional informational processor
 * finding. It returns null unless both observations are present, CPU is at or above 80 percent and
 * GPU is under 30 percent; the caller supplies the timestamp through now.
 */
using CalleRio.Core.Models;
namespace CalleRio.Core.Rules;
public static class CorrelationRules
{
    private const string Source = "CorrelationRules";
    private const double HighUtilizationPercent = 80.0;
    private const double LowUtilizationPercent = 30.0;

    /// <summary>Correlates CPU utilization with GPU utilization. Only reports the high-CPU/low-GPU combination — does not second-guess the reverse direction.</summary>
    public static DiagnosticFinding? EvaluateWorkloadShape(PerformanceObservation? cpuUtilization, PerformanceObservation? gpuUtilization, DateTimeOffset now)
    {
        if (cpuUtilization is null || gpuUtilization is null)
        {
            return null;
        }
        // The thresholds are inclusive on the reporting side. CPU 80 with GPU 29.9 yields a
        // finding, while CPU 79.9 or GPU 30 returns null.
        if (cpuUtilization.Value < HighUtilizationPercent || gpuUtilization.Value >= LowUtilizationPercent)
        {
            return null;
        }
        return new DiagnosticFinding
        {
            FindingId = "correlation-workload-shape",
            Category = DiagnosticCategory.Processor,
            Title = "Workload Observation",
            Description = "Observed CPU usage was high while GPU usage was low during the diagnostic window.",
            Evidence = $"CPU: {cpuUtilization.Value:0}% ({cpuUtilization.Metric}). GPU: {gpuUtilization.Value:0}% ({gpuUtilization.Metric}).",
            Confidence = ConfidenceLevel.Possible,
            Severity = FindingSeverity.Informational,
            Recommendation = "This observation alone does not identify a bottleneck. A full workload-aware analysis (application, resolution, frame rate) is a planned future capability, not part of this diagnostic.",
            RequiresConfirmation = false,
            Timestamp = now,
            Source = Source
        };
    }
}
