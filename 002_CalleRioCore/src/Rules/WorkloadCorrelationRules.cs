/*
 * Converts workload measurements into informational or attention findings with plain-language
 * text. EvaluateCpuGpuShape classifies average CPU and GPU utilization against a high and a low
 * threshold. EvaluateMemoryPressure compares available memory against a floor, and
 * EvaluateDisplayContext records resolution and refresh rate as context only. Each method first
 * handles missing input with a Possible-confidence finding, then returns exactly one finding with
 * a fixed id per topic. Most cases go through the shared Finding helper, which always sets
 * Informational severity. The few that need another category, severity or a recommendation build
 * the finding directly.
 */
using CalleRio.Core.Models;

namespace CalleRio.Core.Rules;

/// <summary>
/// Interprets an observed workload conservatively. These findings describe what a measured
/// session did — they are not cited as evidence of a permanent hardware defect.
/// </summary>
public static class WorkloadCorrelationRules
{
    private const string Source = nameof(WorkloadCorrelationRules);
    /// <summary>
    /// Percent thresholds: a reading counts as high at 80 or above and low strictly below 30;
    /// values in between are moderate.
    /// </summary>
    private const double HighUtilizationPercent = 80.0;
    private const double LowUtilizationPercent = 30.0;
    /// <summary>
    /// Available memory strictly below this percent is reported as pressure; exactly 10 is normal.
    /// </summary>
    private const double LowAvailableMemoryPercent = 10.0;

    public static DiagnosticFinding EvaluateCpuGpuShape(PerformanceObservation? cpu, PerformanceObservation? gpu, DateTimeOffset now)
    {
        if (cpu is null && gpu is null)
        {
            return Finding("workload-cpu-gpu-shape", "Workload Observation",
                "CPU and GPU workload state could not be determined.",
                "Neither CPU nor GPU utilization could be sampled.", ConfidenceLevel.Possible, now);
        }

        // Reaching here with cpu null means gpu is not null, because the both-null case returned
        // above; the null-forgiving operator only tells the compiler so.
        if (cpu is null)
        {
            return Finding("workload-cpu-gpu-shape", "Workload Observation",
                "Unknown CPU workload state.",
                $"GPU utilization was {gpu!.Value:0}%, but CPU utilization could not be sampled.",
                ConfidenceLevel.Possible, now);
        }

        if (gpu is null)
        {
            return Finding("workload-cpu-gpu-shape", "Workload Observation",
                "Unknown GPU workload state.",
                $"CPU utilization was {cpu.Value:0}%, but GPU utilization could not be sampled.",
                ConfidenceLevel.Possible, now);
        }

        // Comparisons use the raw values while the text rounds to whole percent, so a CPU average
        // of 79.6 reads as 80% yet is not high.
        bool cpuHigh = cpu.Value >= HighUtilizationPercent;
        bool gpuHigh = gpu.Value >= HighUtilizationPercent;
        bool cpuLow = cpu.Value < LowUtilizationPercent;
        bool gpuLow = gpu.Value < LowUtilizationPercent;
        // Only the CPU observation's sampling duration is quoted, with at most one decimal place
        // of seconds.
        string evidence = $"CPU average: {cpu.Value:0}%. GPU average: {gpu.Value:0}%. Sampling: {cpu.SamplingDuration.TotalSeconds:0.#}s.";

        // Branches are tested in order and the first match wins; both high gives a Certain
        // observation that names no limiting component.
        if (cpuHigh && gpuHigh)
        {
            return Finding("workload-cpu-gpu-shape", "Workload Observation",
                "CPU and GPU were both heavily utilized during the observation window.",
                evidence + " Interpretation: which component is limiting the workload is unknown — it depends on the specific application.",
                ConfidenceLevel.Certain, now);
        }

        // One side high and the other not, e.g. CPU 85 and GPU 50, gives a Possible CPU-limited
        // finding filed under Processor; the mirrored case below is filed under Graphics.
        if (cpuHigh && !gpuHigh)
        {
            return new DiagnosticFinding
            {
                FindingId = "workload-cpu-gpu-shape",
                Category = DiagnosticCategory.Processor,
                Title = "Workload Observation",
                Description = "Possible CPU-limited workload.",
                Evidence = evidence + " CPU usage was high while GPU usage was comparatively lower during the observation window.",
                Confidence = ConfidenceLevel.Possible,
                Severity = FindingSeverity.Informational,
                Recommendation = "This is a workload observation, not a permanent hardware bottleneck verdict — it reflects only what this PC was doing during the sampling window.",
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source,
            };
        }

        if (gpuHigh && !cpuHigh)
        {
            return new DiagnosticFinding
            {
                FindingId = "workload-cpu-gpu-shape",
                Category = DiagnosticCategory.Graphics,
                Title = "Workload Observation",
                Description = "Possible GPU-limited workload.",
                Evidence = evidence + " GPU usage was high while CPU usage was comparatively lower during the observation window.",
                Confidence = ConfidenceLevel.Possible,
                Severity = FindingSeverity.Informational,
                Recommendation = "This is a workload observation, not a permanent hardware bottleneck verdict — it reflects only what this PC was doing during the sampling window.",
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source,
            };
        }

        // Both must be below 30 for the idle wording; CPU 50 with GPU 20 is neither both low nor
        // has a high side, so it falls to the moderate finding at the end.
        if (cpuLow && gpuLow)
        {
            return Finding("workload-cpu-gpu-shape", "Workload Observation",
                "No significant CPU or GPU utilization was observed during the sampling window.",
                evidence, ConfidenceLevel.Certain, now);
        }

        return Finding("workload-cpu-gpu-shape", "Workload Observation",
            "CPU and GPU utilization were both moderate during the observation window.",
            evidence, ConfidenceLevel.Certain, now);
    }

    public static DiagnosticFinding EvaluateMemoryPressure(double? availableMemoryPercent, DateTimeOffset now)
    {
        // Missing input gives Possible confidence; all three outcomes are filed under the Memory
        // category.
        if (availableMemoryPercent is null)
        {
            return Finding("workload-memory-pressure", "Memory Pressure",
                "Memory pressure during the workload could not be determined.",
                "Available memory could not be read at the time of this observation.",
                ConfidenceLevel.Possible, now, DiagnosticCategory.Memory);
        }

        // Below the floor is the only Attention result in this class; e.g. 7.5 reports Attention
        // with Certain confidence and prints as 7.5%.
        if (availableMemoryPercent.Value < LowAvailableMemoryPercent)
        {
            return new DiagnosticFinding
            {
                FindingId = "workload-memory-pressure",
                Category = DiagnosticCategory.Memory,
                Title = "Memory Pressure",
                Description = "Memory pressure was high during the observation window.",
                Evidence = $"Available memory was {availableMemoryPercent.Value:0.#}% of installed capacity during the workload.",
                Confidence = ConfidenceLevel.Certain,
                Severity = FindingSeverity.Attention,
                Recommendation = "High memory pressure during a workload is commonly caused by running applications, not a hardware defect. Close unnecessary applications, or consider whether additional memory capacity fits your workload.",
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source,
            };
        }

        return Finding("workload-memory-pressure", "Memory Pressure",
            "Memory pressure was normal during the observation window.",
            $"Available memory was {availableMemoryPercent.Value:0.#}% of installed capacity during the workload.",
            ConfidenceLevel.Certain, now, DiagnosticCategory.Memory);
    }

    public static DiagnosticFinding EvaluateDisplayContext(int? width, int? height, int? refreshHz, DateTimeOffset now)
    {
        // A missing or non-positive width or height, such as 1920 by 0, is treated as unavailable;
        // the refresh rate alone never causes this branch.
        if (width is null or <= 0 || height is null or <= 0)
        {
            return Finding("workload-display-context", "Display Context",
                "Display resolution and refresh rate could not be determined for this observation.",
                "Current display settings were not available.", ConfidenceLevel.Possible, now, DiagnosticCategory.Display);
        }

        // The refresh suffix is added only for a positive value, so 1920, 1080 and a null refresh
        // give the text 1920 × 1080 with nothing after it.
        string refresh = refreshHz is > 0 ? $" @ {refreshHz}Hz" : string.Empty;
        return Finding("workload-display-context", "Display Context",
            $"Observation captured at {width} × {height}{refresh}.",
            $"Current display setting: {width} × {height}{refresh}. This is context for the observation, not a performance verdict.",
            ConfidenceLevel.Certain, now, DiagnosticCategory.Display);
    }

    /// <summary>
    /// Shared builder used by most branches above: severity is always Informational, no
    /// recommendation is set, and the category defaults to Processor unless a caller passes
    /// another.
    /// </summary>
    private static DiagnosticFinding Finding(string id, string title, string description, string evidence, ConfidenceLevel confidence, DateTimeOffset now,
        DiagnosticCategory category = DiagnosticCategory.Processor) => new()
    {
        FindingId = id,
        Category = category,
        Title = title,
        Description = description,
        Evidence = evidence,
        Confidence = confidence,
        Severity = FindingSeverity.Informational,
        RequiresConfirmation = false,
        Timestamp = now,
        Source = Source,
    };
}
