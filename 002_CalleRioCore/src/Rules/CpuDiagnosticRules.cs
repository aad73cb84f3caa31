/*
 * Maps individual processor facts, already gathered by the caller, into DiagnosticFinding records
 * for the Processor category. Each public method returns exactly one non-null finding with a fixed
 * FindingId. A missing input gives an Informational finding with Possible confidence instead of
 * null. A non-OK status is the only way to reach Critical, and only high sampled utilization or
 * detected throttling gives Attention. These are the severities that
 * DiagnosticRollup.ComputeCategoryStatus ranks.
 */
using CalleRio.Core.Models;
namespace CalleRio.Core.Rules;
public static class CpuDiagnosticRules
{
    private const string Source = "CpuDiagnosticRules";
    /// <summary>
    /// This threshold is used only by EvaluateSampledUtilization, and an average of exactly 90
    /// counts as high. EvaluateCurrentLoad never grades its single reading.
    /// </summary>
    private const double HighAverageUtilizationPercent = 90.0;

    public static DiagnosticFinding EvaluateStatus(string? status, DateTimeOffset now)
    {
        // Null, whitespace and the literal Unknown in any letter case are all treated as no
        // answer, so they never reach the Critical grading below.
        if (string.IsNullOrWhiteSpace(status) || string.Equals(status, "Unknown", StringComparison.OrdinalIgnoreCase))
        {
            return new DiagnosticFinding
            {
                FindingId = "cpu-status",
                Category = DiagnosticCategory.Processor,
                Title = "Processor Status",
                Description = "Unable to determine processor status.",
                Evidence = "Windows did not report a processor status.",
                Confidence = ConfidenceLevel.Possible,
                Severity = FindingSeverity.Informational,
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source
            };
        }
        // Any other non-empty text that is not OK, compared without regard to case, is graded
        // Critical with Certain confidence. The status text is echoed verbatim in Evidence.
        var isOk = string.Equals(status, "OK", StringComparison.OrdinalIgnoreCase);
        return new DiagnosticFinding
        {
            FindingId = "cpu-status",
            Category = DiagnosticCategory.Processor,
            Title = "Processor Status",
            Description = isOk ? "The processor is reporting normally." : "The processor is reporting a problem status.",
            Evidence = "Windows reports processor status: " + status + ".",
            Confidence = ConfidenceLevel.Certain,
            Severity = isOk ? FindingSeverity.Informational : FindingSeverity.Critical,
            Recommendation = isOk ? null : "Contact your computer engineer.",
            RequiresConfirmation = false,
            Timestamp = now,
            Source = Source
        };
    }

    public static DiagnosticFinding EvaluateCurrentLoad(int? loadPercentage, DateTimeOffset now)
    {
        // Only null takes this branch; a reported 0 is shown as 0% like any other value.
        if (loadPercentage is null)
        {
            return new DiagnosticFinding
            {
                FindingId = "cpu-load",
                Category = DiagnosticCategory.Processor,
                Title = "Processor Utilization",
                Description = "Unable to determine current processor utilization.",
                Evidence = "Windows did not report a current load percentage.",
                Confidence = ConfidenceLevel.Possible,
                Severity = FindingSeverity.Informational,
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source
            };
        }
        // The moment's load is reported as-is and never graded, so even 100% stays Informational.
        // Only EvaluateSampledUtilization grades utilization, and it works from an average over a
        // window.
        return new DiagnosticFinding
        {
            FindingId = "cpu-load",
            Category = DiagnosticCategory.Processor,
            Title = "Processor Utilization",
            Description = $"Processor utilization was {loadPercentage}% at the moment of this check.",
            Evidence = $"Current load: {loadPercentage}%.",
            Confidence = ConfidenceLevel.Certain,
            Severity = FindingSeverity.Informational,
            RequiresConfirmation = false,
            Timestamp = now,
            Source = Source
        };
    }

    public static DiagnosticFinding EvaluateClockSpeed(int? maxClockMHz, int? currentClockMHz, DateTimeOffset now)
    {
        // The fallback is taken only when both clocks are null. If just one is present, the normal
        // finding is returned and Describe prints the other as unavailable.
        if (maxClockMHz is null && currentClockMHz is null)
        {
            return new DiagnosticFinding
            {
                FindingId = "cpu-clock",
                Category = DiagnosticCategory.Processor,
                Title = "Processor Clock Speed",
                Description = "Clock speed information unavailable.",
                Evidence = "Windows did not report a clock speed for this processor.",
                Confidence = ConfidenceLevel.Possible,
                Severity = FindingSeverity.Informational,
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source
            };
        }

        // Example: max 3600 and current 0 gives "Reported base clock: 3600 MHz. Reported current
        // clock: unavailable." with Certain confidence, because zero is rendered as unavailable.
        return new DiagnosticFinding
        {
            FindingId = "cpu-clock",
            Category = DiagnosticCategory.Processor,
            Title = "Processor Clock Speed",
            Description = $"Reported base clock: {Describe(maxClockMHz)}. Reported current clock: {Describe(currentClockMHz)}.",
            Evidence = "Source: Win32_Processor (a point-in-time WMI snapshot, not a continuous real-time measurement).",
            Confidence = ConfidenceLevel.Certain,
            Severity = FindingSeverity.Informational,
            RequiresConfirmation = false,
            Timestamp = now,
            Source = Source
        };
    }

    /// <summary>
    /// Zero and negative values print as unavailable just like null, so a non-positive reading
    /// never appears as a real speed.
    /// </summary>
    private static string Describe(int? mhz) => mhz is { } value && value > 0 ? $"{value} MHz" : "unavailable";

    public static DiagnosticFinding EvaluateSampledUtilization(SampledMetric sample, DateTimeOffset now)
    {
        // Only the average is compared, never the peak. A peak of 100 with an average of 89 stays
        // Informational and Certain. An average of 90 gives Attention with Likely confidence and
        // the explanatory recommendation.
        var isHigh = sample.Average >= HighAverageUtilizationPercent;
        return new DiagnosticFinding
        {
            FindingId = "cpu-sampled-utilization",
            Category = DiagnosticCategory.Processor,
            Title = "Processor Utilization (Sampled)",
            Description = isHigh
                ? "CPU usage was very high during the diagnostic window."
                : $"Average CPU utilization during the diagnostic window was {sample.Average:0}%.",
            Evidence = $"Sampling: {sample.Duration.TotalSeconds:0.#}s ({sample.SampleCount} samples). Average: {sample.Average:0}%. Peak: {sample.Peak:0}%.",
            Confidence = isHigh ? ConfidenceLevel.Likely : ConfidenceLevel.Certain,
            Severity = isHigh ? FindingSeverity.Attention : FindingSeverity.Informational,
            Recommendation = isHigh
                ? "High CPU usage during this window does not by itself indicate a hardware problem — it is commonly caused by running applications or background processes."
                : null,
            RequiresConfirmation = false,
            Timestamp = now,
            Source = Source
        };
    }

    public static DiagnosticFinding EvaluateThrottling(bool? throttlingDetected, DateTimeOffset now)
    {
        // Null means no reading was available. False is a real negative result and goes to the
        // finding below.
        if (throttlingDetected is null)
        {
            return new DiagnosticFinding
            {
                FindingId = "cpu-throttling",
                Category = DiagnosticCategory.Processor,
                Title = "Processor Throttling",
                Description = "Processor throttling status could not be determined.",
                Evidence = "No trustworthy Windows API for throttling state was available on this system.",
                Confidence = ConfidenceLevel.Possible,
                Severity = FindingSeverity.Informational,
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source
            };
        }
        // Both outcomes carry Likely confidence and no recommendation; only true raises the
        // severity to Attention.
        return new DiagnosticFinding
        {
            FindingId = "cpu-throttling",
            Category = DiagnosticCategory.Processor,
            Title = "Processor Throttling",
            Description = throttlingDetected.Value
                ? "Processor performance may be reduced by thermal or power conditions."
                : "No processor throttling was indicated.",
            Evidence = throttlingDetected.Value
                ? "Multiple trustworthy indicators were consistent with throttling."
                : "No throttling indicators were present.",
            Confidence = ConfidenceLevel.Likely,
            Severity = throttlingDetected.Value ? FindingSeverity.Attention : FindingSeverity.Informational,
            RequiresConfirmation = false,
            Timestamp = now,
            Source = Source
        };
    }

    public static DiagnosticFinding EvaluateTemperature(double? temperatureCelsius, DateTimeOffset now)
    {
        // Null is the only unavailable case here; any numeric value, including 0 or a very high
        // one, is reported.
        if (temperatureCelsius is null)
        {
            return new DiagnosticFinding
            {
                FindingId = "cpu-temperature",
                Category = DiagnosticCategory.Processor,
                Title = "Processor Temperature",
                Description = "Temperature information unavailable.",
                Evidence = "This system does not expose processor temperature through a reliable Windows API without vendor-specific tools.",
                Confidence = ConfidenceLevel.Possible,
                Severity = FindingSeverity.Informational,
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source
            };
        }
        // The temperature is never graded here, so it stays Informational at any value. A high
        // reading is only flagged by ThermalCorrelationRules, and only together with high
        // utilization.
        return new DiagnosticFinding
        {
            FindingId = "cpu-temperature",
            Category = DiagnosticCategory.Processor,
            Title = "Processor Temperature",
            Description = $"Processor temperature was {temperatureCelsius:0}°C at the moment of this check.",
            Evidence = $"Reported temperature: {temperatureCelsius:0}°C.",
            Confidence = ConfidenceLevel.Likely,
            Severity = FindingSeverity.Informational,
            RequiresConfirmation = false,
            Timestamp = now,
            Source = Source
        };
    }
}
