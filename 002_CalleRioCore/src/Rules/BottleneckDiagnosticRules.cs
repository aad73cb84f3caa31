/*
 * Turns one observation window of workload measurements into a bottleneck verdict with supporting
 * findings, unknowns and recommendations. Evaluate runs the private checks in a fixed order, and
 * each check writes into three shared lists: findings, unknown notes, and the bottleneck types it
 * triggered. The thermal check runs last because it removes the CPU-limited type that the CPU/GPU
 * check may have added and puts a thermal type in its place. After the display-context finding is
 * appended, the number of distinct triggered types decides the result. No type gives None or
 * Unknown, one type becomes the primary limitation, and more than one gives Mixed.
 */
using CalleRio.Core.Models;

namespace CalleRio.Core.Rules;

public static class BottleneckDiagnosticRules
{
    /// <summary>
    /// Stamped on every finding through the Finding helper, so all findings built here carry this
    /// class name as their source.
    /// </summary>
    private const string Source = nameof(BottleneckDiagnosticRules);

    /// <summary>
    /// Shared by the CPU and GPU averages, and also the average at or above which the single-core
    /// note is skipped. Comparisons are inclusive, so exactly 90 counts as high.
    /// </summary>
    private const double HighUtilizationPercent = 90d;
    private const double LowAvailableMemoryPercent = 10d;
    private const double HighVramUsagePercent = 90d;
    private const double HighStorageActivityPercent = 50d;
    private const double HighThermalCelsius = 85d;
    /// <summary>
    /// Lower than HighUtilizationPercent, so a hot CPU averaging 80–89% can trigger a thermal
    /// limitation even though it never counted as CPU-limited.
    /// </summary>
    private const double ThermalHighUtilizationPercent = 80d;
    private const double SingleCoreSaturationPercent = 95d;
    /// <summary>
    /// A current clock below 90% of the maximum counts as reduced. For example, with a 4000 MHz
    /// maximum, any current clock under 3600 MHz qualifies.
    /// </summary>
    private const double ReducedClockRatio = 0.9d;

    /// <summary>
    /// The caller supplies now, and it is the only timestamp used. It goes on every finding and on
    /// EvaluatedAt, so the same inputs always produce identical results.
    /// </summary>
    public static BottleneckAnalysisResult Evaluate(BottleneckWorkloadContext context, DateTimeOffset now)
    {
        var findings = new List<DiagnosticFinding>();
        var unknowns = new List<string>();
        var triggered = new List<BottleneckType>();

        // Order matters. EvaluateThermal must run after EvaluateCpuGpuShape, because it removes
        // PossibleCpuLimited from triggered and relies on it already being there.
        EvaluateCpuGpuShape(context, findings, triggered, now);
        EvaluateSingleCoreNote(context, findings, now);
        EvaluateMemory(context, findings, unknowns, triggered, now);
        EvaluateVram(context, findings, unknowns, triggered, now);
        EvaluateStorage(context, findings, unknowns, triggered, now);
        EvaluateThermal(context, findings, unknowns, triggered, now);
        // Appended unconditionally, so the result always holds at least this finding plus one per
        // check. Any recommendation it carries joins the list built below.
        findings.Add(WorkloadCorrelationRules.EvaluateDisplayContext(context.DisplayWidth, context.DisplayHeight, context.DisplayRefreshHz, now));

        // Only the count of distinct types is used to choose among the branches below, and the
        // same list becomes the secondary limitations when it is Mixed.
        var distinct = triggered.Distinct().ToList();
        // Recommendations are deduplicated by string value and kept in the order their findings
        // were added, so identical advice from several findings appears once.
        var recommendations = findings
            .Where(f => f.Recommendation is not null)
            .Select(f => f.Recommendation!)
            .Distinct()
            .ToList();

        BottleneckType primary;
        IReadOnlyList<BottleneckType> secondary;
        ConfidenceLevel confidence;
        BottleneckOverallState overall;
        var reasons = new List<string>();

        // No check triggered a type. The outcome now depends only on whether any processor data
        // existed at all.
        if (distinct.Count == 0)
        {
            // Unknown is chosen only when both CPU and GPU averages are missing. Missing memory,
            // VRAM, storage or temperature data alone still leads to None with Certain confidence.
            if (context.CpuAverage is null && context.GpuAverage is null)
            {
                primary = BottleneckType.Unknown;
                secondary = [];
                confidence = ConfidenceLevel.Possible;
                overall = BottleneckOverallState.Unknown;
                reasons.Add("Insufficient performance data was available to determine a workload limitation.");
            }
            else
            {
                primary = BottleneckType.None;
                secondary = [];
                confidence = ConfidenceLevel.Certain;
                overall = BottleneckOverallState.NoClearLimitation;
                reasons.Add("No significant resource limitation was identified during this observation window.");
            }
        }
        else if (distinct.Count == 1)
        {
            primary = distinct[0];
            secondary = [];
            // Mirrors the confidence of the triggering finding. Memory becomes Likely only when
            // paging was confirmed high, thermal is always Likely, and every other single type
            // stays Possible.
            confidence = primary switch
            {
                BottleneckType.PossibleMemoryLimited => context.PagingActivityHigh == true
                    ? ConfidenceLevel.Likely
                    : ConfidenceLevel.Possible,
                BottleneckType.PossibleThermalLimited => ConfidenceLevel.Likely,
                _ => ConfidenceLevel.Possible
            };
            overall = BottleneckOverallState.PossibleLimitation;
            reasons.Add(DescribePrimary(primary));
        }
        else
        {
            // Example: CPU at 95% and GPU at 92% trigger two types. Primary becomes Mixed, and
            // both types are listed as secondary limitations.
            primary = BottleneckType.Mixed;
            secondary = distinct;
            confidence = ConfidenceLevel.Possible;
            overall = BottleneckOverallState.PossibleLimitation;
            reasons.Add("Multiple resources showed high utilization or pressure during the same observation window, so no single limiting component could be identified.");
        }

        return new BottleneckAnalysisResult
        {
            OverallState = overall,
            PrimaryLimitation = primary,
            SecondaryLimitations = secondary,
            Confidence = confidence,
            Reasons = reasons,
            Context = context,
            Findings = findings,
            Unknowns = unknowns.Distinct().ToList(),
            Recommendations = recommendations,
            EvaluatedAt = now
        };
    }

    /// <summary>
    /// Every path adds exactly one "bottleneck-cpu-gpu" finding and then returns. Its category is
    /// Graphics only when the GPU is the known or high side; otherwise it is Processor.
    /// </summary>
    private static void EvaluateCpuGpuShape(
        BottleneckWorkloadContext context,
        List<DiagnosticFinding> findings,
        List<BottleneckType> triggered,
        DateTimeOffset now)
    {
        // A pattern match on a nullable value is false for null, so a missing average is never
        // treated as high.
        var cpuHigh = context.CpuAverage is >= HighUtilizationPercent;
        var gpuHigh = context.GpuAverage is >= HighUtilizationPercent;

        if (context.CpuAverage is null && context.GpuAverage is null)
        {
            findings.Add(Finding("bottleneck-cpu-gpu", DiagnosticCategory.Processor,
                "CPU/GPU Workload", "CPU and GPU workload state could not be determined.",
                "Neither CPU nor GPU utilization could be sampled during the observation window.",
                ConfidenceLevel.Possible, FindingSeverity.Informational, now));
            return;
        }

        // Only the GPU average is known. A high GPU can still trigger GPU-limited, but the CPU
        // cannot trigger anything here.
        if (context.CpuAverage is null)
        {
            findings.Add(Finding("bottleneck-cpu-gpu", DiagnosticCategory.Processor,
                "CPU/GPU Workload", "Unknown CPU workload state.",
                $"GPU utilization averaged {context.GpuAverage:0}% during the observation, but CPU utilization could not be sampled.",
                ConfidenceLevel.Possible, FindingSeverity.Informational, now));
            if (gpuHigh) { triggered.Add(BottleneckType.PossibleGpuLimited); }
            return;
        }

        // Only the CPU average is known. This mirrors the previous branch, with the CPU as the
        // only side that can trigger.
        if (context.GpuAverage is null)
        {
            findings.Add(Finding("bottleneck-cpu-gpu", DiagnosticCategory.Graphics,
                "CPU/GPU Workload", "Unknown GPU workload state.",
                $"CPU utilization averaged {context.CpuAverage:0}% during the observation, but GPU utilization could not be sampled.",
                ConfidenceLevel.Possible, FindingSeverity.Informational, now));
            if (cpuHigh) { triggered.Add(BottleneckType.PossibleCpuLimited); }
            return;
        }

        // Built only once both averages are known, and shared as the prefix of every remaining
        // finding's evidence.
        var evidence = $"CPU average: {context.CpuAverage:0}% (peak {context.CpuPeak:0}%). GPU average: {context.GpuAverage:0}% (peak {context.GpuPeak:0}%). Observation window: {context.Duration.TotalSeconds:0.#}s.";

        // Both sides at or above 90% add both types, which later resolves to Mixed in Evaluate.
        // The finding is Certain about the observation but assigns no limiting component.
        if (cpuHigh && gpuHigh)
        {
            triggered.Add(BottleneckType.PossibleCpuLimited);
            triggered.Add(BottleneckType.PossibleGpuLimited);
            findings.Add(Finding("bottleneck-cpu-gpu", DiagnosticCategory.Processor,
                "CPU/GPU Workload", "CPU and GPU were both heavily utilized during the observation window.",
                evidence + " Which component (if any) is primarily limiting this workload cannot be determined from utilization alone — it depends on the specific application.",
                ConfidenceLevel.Certain, FindingSeverity.Informational, now));
            return;
        }

        if (cpuHigh)
        {
            triggered.Add(BottleneckType.PossibleCpuLimited);
            findings.Add(Finding("bottleneck-cpu-gpu", DiagnosticCategory.Processor,
                "CPU/GPU Workload", "Possible CPU-limited workload.",
                evidence + " CPU usage remained high while GPU usage was comparatively lower during the observation window.",
                ConfidenceLevel.Possible, FindingSeverity.Informational, now,
                "Consider testing the workload at a higher resolution or with different graphics settings to determine whether the workload behavior changes. This is a workload observation, not a permanent hardware verdict."));
            return;
        }

        if (gpuHigh)
        {
            triggered.Add(BottleneckType.PossibleGpuLimited);
            findings.Add(Finding("bottleneck-cpu-gpu", DiagnosticCategory.Graphics,
                "CPU/GPU Workload", "Possible GPU-limited workload.",
                evidence + " GPU usage remained high while CPU usage was comparatively lower during the observation window.",
                ConfidenceLevel.Possible, FindingSeverity.Informational, now,
                "Consider observing the workload at a lower resolution or with different graphics settings if you want to determine how much GPU load changes. This is a workload observation, not a permanent hardware verdict."));
            return;
        }

        // Reached when both averages are known and both are below 90%. Nothing is triggered.
        findings.Add(Finding("bottleneck-cpu-gpu", DiagnosticCategory.Processor,
            "CPU/GPU Workload", "No significant sustained CPU or GPU utilization was observed during this window.",
            evidence + " Low utilization does not necessarily mean this PC is underperforming — a frame-rate cap, VSync, a light workload, or an idle/menu state during the observation can all produce this pattern.",
            ConfidenceLevel.Certain, FindingSeverity.Informational, now));
    }

    /// <summary>
    /// Adds an informational finding only; it never adds to triggered, so it cannot change the
    /// primary limitation.
    /// </summary>
    private static void EvaluateSingleCoreNote(
        BottleneckWorkloadContext context,
        List<DiagnosticFinding> findings,
        DateTimeOffset now)
    {
        // Both the CPU average and the busiest logical processor's utilization are required; if
        // either is missing, no note is added.
        if (context.CpuAverage is not { } avg || context.HighestLogicalProcessorUtilization is not { } peak)
        {
            return;
        }

        // Example: the busiest logical processor at 97% with a 40% average adds the note. A 92%
        // average skips it, because the CPU/GPU check already flagged the CPU as high.
        if (peak < SingleCoreSaturationPercent || avg >= HighUtilizationPercent)
        {
            return;
        }

        findings.Add(Finding("bottleneck-cpu-single-core", DiagnosticCategory.Processor,
            "CPU Thread Utilization", "One or more CPU threads were highly utilized during the observation.",
            $"Highest single logical-processor utilization: {peak:0}%, while overall CPU utilization averaged {avg:0.#}%. A single busy thread can limit a workload even when overall CPU usage looks moderate.",
            ConfidenceLevel.Possible, FindingSeverity.Informational, now));
    }

    /// <summary>
    /// Produces one "bottleneck-memory" finding. Only available memory below 10% triggers
    /// PossibleMemoryLimited, and PagingActivityHigh is treated as three states: true, false and
    /// unmeasured.
    /// </summary>
    private static void EvaluateMemory(
        BottleneckWorkloadContext context,
        List<DiagnosticFinding> findings,
        List<string> unknowns,
        List<BottleneckType> triggered,
        DateTimeOffset now)
    {
        // Missing memory data adds both an unknown note and an informational finding, then stops
        // without triggering anything.
        if (context.MemoryAvailablePercent is null)
        {
            unknowns.Add("Available memory could not be measured during this observation.");
            findings.Add(Finding("bottleneck-memory", DiagnosticCategory.Memory,
                "Memory Pressure", "Memory pressure during the workload could not be determined.",
                "Available memory could not be read during this observation window.",
                ConfidenceLevel.Possible, FindingSeverity.Informational, now));
            return;
        }

        // Strictly below 10%. For example, 8% available triggers the limitation, while exactly 10%
        // is reported as normal.
        if (context.MemoryAvailablePercent.Value < LowAvailableMemoryPercent)
        {
            triggered.Add(BottleneckType.PossibleMemoryLimited);
            // Only confirmed high paging raises confidence to Likely; both false and null leave it
            // at Possible.
            var confidence = context.PagingActivityHigh == true ? ConfidenceLevel.Likely : ConfidenceLevel.Possible;
            var pagingNote = context.PagingActivityHigh == true
                ? " Significant paging activity was also observed, which further supports memory pressure as a contributing factor."
                : context.PagingActivityHigh == false
                    ? " Paging activity was not significantly elevated during the observation."
                    : " Paging activity could not be measured during this observation, which limits confidence in this interpretation.";
            // An unmeasured paging state is also recorded as an unknown, so the result explains
            // why confidence stayed at Possible.
            if (context.PagingActivityHigh is null)
            {
                unknowns.Add("Paging activity could not be measured, which limits confidence in the memory-pressure interpretation.");
            }

            findings.Add(Finding("bottleneck-memory", DiagnosticCategory.Memory,
                "Memory Pressure", "Possible memory-limited workload.",
                $"Available memory was {context.MemoryAvailablePercent.Value:0.#}% of installed capacity during the observation window.{pagingNote}",
                confidence, FindingSeverity.Attention, now,
                "High memory pressure during a workload is commonly caused by running applications, not a hardware defect. Close unnecessary applications, or evaluate whether additional memory capacity is appropriate for this workload."));
        }
        else
        {
            findings.Add(Finding("bottleneck-memory", DiagnosticCategory.Memory,
                "Memory Pressure", "Memory pressure was normal during the observation window.",
                $"Available memory was {context.MemoryAvailablePercent.Value:0.#}% of installed capacity.",
                ConfidenceLevel.Certain, FindingSeverity.Informational, now));
        }
    }

    /// <summary>
    /// Produces one "bottleneck-vram" finding. It triggers PossibleVramPressure when used memory is
    /// at least 90% of total.
    /// </summary>
    private static void EvaluateVram(
        BottleneckWorkloadContext context,
        List<DiagnosticFinding> findings,
        List<string> unknowns,
        List<BottleneckType> triggered,
        DateTimeOffset now)
    {
        // Rejecting a total that is null, zero or negative keeps the division below from producing
        // infinity or NaN.
        if (context.VramTotalBytes is null or <= 0 || context.VramUsedBytes is null)
        {
            unknowns.Add("GPU memory (VRAM) usage could not be measured during this observation.");
            findings.Add(Finding("bottleneck-vram", DiagnosticCategory.Graphics,
                "GPU Memory (VRAM)", "GPU memory usage could not be determined for this observation.",
                "Dedicated GPU memory usage and/or capacity were not available on this system.",
                ConfidenceLevel.Possible, FindingSeverity.Informational, now));
            return;
        }

        // The cast to double avoids integer division. Example: 7_500_000_000 used of 8_000_000_000
        // total gives 93.75%, which triggers pressure.
        var usagePercent = (double)context.VramUsedBytes.Value / context.VramTotalBytes.Value * 100d;
        if (usagePercent >= HighVramUsagePercent)
        {
            triggered.Add(BottleneckType.PossibleVramPressure);
            findings.Add(Finding("bottleneck-vram", DiagnosticCategory.Graphics,
                "GPU Memory (VRAM)", "Possible VRAM pressure.",
                $"Dedicated GPU memory usage was {FormatBytes(context.VramUsedBytes.Value)} of {FormatBytes(context.VramTotalBytes.Value)} ({usagePercent:0.#}%) during the observation window.",
                ConfidenceLevel.Possible, FindingSeverity.Attention, now,
                "This does not mean this GPU has insufficient VRAM for every game — VRAM needs vary by title, resolution and settings. If you notice stuttering or texture issues in a specific game, consider lowering texture quality or resolution for that game."));
        }
        else
        {
            findings.Add(Finding("bottleneck-vram", DiagnosticCategory.Graphics,
                "GPU Memory (VRAM)", "GPU memory usage was within a normal range during the observation window.",
                $"Dedicated GPU memory usage was {FormatBytes(context.VramUsedBytes.Value)} of {FormatBytes(context.VramTotalBytes.Value)} ({usagePercent:0.#}%).",
                ConfidenceLevel.Possible, FindingSeverity.Informational, now));
        }
    }

    /// <summary>
    /// Produces one "bottleneck-storage" finding from live activity, which is combined with the
    /// cached findings from an earlier diagnostic run.
    /// </summary>
    private static void EvaluateStorage(
        BottleneckWorkloadContext context,
        List<DiagnosticFinding> findings,
        List<string> unknowns,
        List<BottleneckType> triggered,
        DateTimeOffset now)
    {
        // This unknown is recorded independently of live activity, and the method then continues
        // rather than returning.
        if (context.CachedStorageStatus is null)
        {
            unknowns.Add("No recent Check My PC/Deep Diagnosis result is available to provide storage health context — run one for a fuller picture.");
        }

        // Without a live activity figure, the cached findings are not consulted, and nothing is
        // triggered.
        if (context.StorageActivityPercent is null)
        {
            unknowns.Add("Storage activity could not be measured during this observation.");
            findings.Add(Finding("bottleneck-storage", DiagnosticCategory.Storage,
                "Storage Activity", "Storage activity could not be determined for this observation.",
                "Live storage activity could not be sampled during this observation window.",
                ConfidenceLevel.Possible, FindingSeverity.Informational, now));
            return;
        }

        // Inclusive threshold, so exactly 50% activity counts as high.
        var activityHigh = context.StorageActivityPercent.Value >= HighStorageActivityPercent;
        // The first cached storage finding with Attention or Critical severity is used. High live
        // activity triggers a storage limitation only when such a finding exists. High activity
        // alone stays Informational.
        var cachedStorageProblem = context.CachedStorageFindings.FirstOrDefault(f =>
            f.Severity is FindingSeverity.Attention or FindingSeverity.Critical);

        // The finding takes its title from the cached problem and quotes that problem's
        // description and evidence, so it depends on that cached finding's content.
        if (activityHigh && cachedStorageProblem is not null)
        {
            triggered.Add(BottleneckType.PossibleStorageLimited);
            findings.Add(Finding("bottleneck-storage", DiagnosticCategory.Storage,
                cachedStorageProblem.Title, "Possible storage-limited workload.",
                $"Storage activity averaged {context.StorageActivityPercent.Value:0.#}% during this observation window. The most recent diagnostic run also reported: \"{cachedStorageProblem.Description}\" ({cachedStorageProblem.Evidence})",
                ConfidenceLevel.Possible, FindingSeverity.Attention, now,
                "Check the storage connection, cable and motherboard port where applicable. A slow storage benchmark alone does not prove this specific workload is storage-limited — this combines that result with real activity observed during this session."));
        }
        else if (activityHigh)
        {
            findings.Add(Finding("bottleneck-storage", DiagnosticCategory.Storage,
                "Storage Activity", "Storage was active during the observation window.",
                $"Storage activity averaged {context.StorageActivityPercent.Value:0.#}% during this observation window. No storage health or performance issue was found in the most recent diagnostic run.",
                ConfidenceLevel.Certain, FindingSeverity.Informational, now));
        }
        else
        {
            findings.Add(Finding("bottleneck-storage", DiagnosticCategory.Storage,
                "Storage Activity", "Storage activity was low during the observation window.",
                $"Storage activity averaged {context.StorageActivityPercent.Value:0.#}%.",
                ConfidenceLevel.Certain, FindingSeverity.Informational, now));
        }
    }

    /// <summary>
    /// Produces one "bottleneck-thermal-cpu" finding. A thermal limitation requires both a high
    /// temperature and high CPU utilization.
    /// </summary>
    private static void EvaluateThermal(
        BottleneckWorkloadContext context,
        List<DiagnosticFinding> findings,
        List<string> unknowns,
        List<BottleneckType> triggered,
        DateTimeOffset now)
    {
        // Added on every call, before any check, so every result reports the GPU temperature as
        // unknown.
        unknowns.Add("GPU temperature could not be measured on this system — no thermal conclusion is made for the GPU.");

        // Both the detection flag and a value are required; either one alone counts as unmeasured.
        if (!context.CpuTemperatureDetected || context.CpuTemperatureCelsius is null)
        {
            unknowns.Add("CPU temperature could not be measured during this observation — thermal limitation could not be determined.");
            findings.Add(Finding("bottleneck-thermal-cpu", DiagnosticCategory.Processor,
                "CPU Thermal Correlation", "Thermal limitation could not be determined.",
                "CPU temperature was not available on this system.",
                ConfidenceLevel.Possible, FindingSeverity.Informational, now));
            return;
        }

        // Example: 88°C with an 85% CPU average triggers a thermal limitation. 88°C with a 50%
        // average, or 80°C at any utilization, falls to the else branch.
        if (context.CpuTemperatureCelsius.Value >= HighThermalCelsius
            && context.CpuAverage is { } cpuAvg && cpuAvg >= ThermalHighUtilizationPercent)
        {
            // Replaces any CPU-limited entry, so a hot, busy CPU is reported as thermal-limited
            // rather than as both. Remove does nothing if the type was never added.
            triggered.Remove(BottleneckType.PossibleCpuLimited);
            triggered.Add(BottleneckType.PossibleThermalLimited);

            var clockNote = string.Empty;
            // Both clock values must be positive, and the current clock must fall under 90% of the
            // maximum. The note is appended to the evidence only and does not change confidence.
            if (context.CpuMaxClockMHz is > 0 && context.CpuCurrentClockMHz is > 0
                && context.CpuCurrentClockMHz.Value < context.CpuMaxClockMHz.Value * ReducedClockRatio)
            {
                clockNote = $" The reported current clock speed ({context.CpuCurrentClockMHz}MHz) also appeared reduced relative to the maximum rated clock ({context.CpuMaxClockMHz}MHz) — a single snapshot, not a continuous measurement.";
            }

            findings.Add(Finding("bottleneck-thermal-cpu", DiagnosticCategory.Processor,
                "CPU Thermal Correlation", "Possible thermal-limited performance.",
                $"CPU temperature was {context.CpuTemperatureCelsius.Value:0}°C while CPU utilization averaged {cpuAvg:0}%.{clockNote}",
                ConfidenceLevel.Likely, FindingSeverity.Attention, now,
                "Check that airflow, fans and vents are unobstructed and free of dust."));
        }
        else
        {
            findings.Add(Finding("bottleneck-thermal-cpu", DiagnosticCategory.Processor,
                "CPU Thermal Correlation", "No thermal limitation was indicated during the observation window.",
                $"CPU temperature was {context.CpuTemperatureCelsius.Value:0}°C.",
                ConfidenceLevel.Likely, FindingSeverity.Informational, now));
        }
    }

    /// <summary>
    /// Used only when exactly one type was triggered. The default arm covers any other enum value.
    /// </summary>
    private static string DescribePrimary(BottleneckType type) => type switch
    {
        BottleneckType.PossibleCpuLimited => "CPU usage remained high while other resources were comparatively lower during the observation window.",
        BottleneckType.PossibleGpuLimited => "GPU usage remained high while other resources were comparatively lower during the observation window.",
        BottleneckType.PossibleMemoryLimited => "Available memory was low during the observation window.",
        BottleneckType.PossibleVramPressure => "GPU memory (VRAM) usage was close to capacity during the observation window.",
        BottleneckType.PossibleStorageLimited => "Storage activity combined with a known storage issue during the observation window.",
        BottleneckType.PossibleThermalLimited => "CPU temperature was high alongside high CPU utilization during the observation window.",
        _ => "A possible workload limitation was observed."
    };

    /// <summary>
    /// Uses decimal units (1e9 and 1e6), not binary ones. For example, 8_000_000_000 formats as "8
    /// GB", and 512_000_000 as "512 MB".
    /// </summary>
    private static string FormatBytes(long bytes) => bytes >= 1_000_000_000L
        ? $"{bytes / 1e9:0.#} GB"
        : $"{bytes / 1e6:0.#} MB";

    /// <summary>
    /// Central constructor for every finding in this class. It fixes RequiresConfirmation to false
    /// and Source to the class name, so the individual checks only supply what varies.
    /// </summary>
    private static DiagnosticFinding Finding(
        string id,
        DiagnosticCategory category,
        string title,
        string description,
        string evidence,
        ConfidenceLevel confidence,
        FindingSeverity severity,
        DateTimeOffset now,
        string? recommendation = null) => new()
    {
        FindingId = id,
        Category = category,
        Title = title,
        Description = description,
        Evidence = evidence,
        Confidence = confidence,
        Severity = severity,
        Recommendation = recommendation,
        RequiresConfirmation = false,
        Timestamp = now,
        Source = Source
    };
}
