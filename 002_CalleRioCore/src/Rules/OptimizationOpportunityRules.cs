/*
 * Turns one GPU telemetry snapshot, an optional Advanced Performance limitation, CUDA and ROCm
 * capability info and an optional driver health status into advisory opportunities and a separate
 * list of unknowns. Evaluate runs a fixed sequence of Append helpers, and each helper writes into
 * the same two lists. Each telemetry helper first checks that its readings are available. When
 * they are missing, it adds a sentence to the unknowns instead of an opportunity. Every
 * opportunity built here is marked TuningRiskLevel.Safe, and the code only builds lists.
 */
using CalleRio.Core.Models;

namespace CalleRio.Core.Rules;

/// <summary>
/// Safe optimization-opportunity interpretation. Tuning knowledge is advisory only and any presence
/// is factual and contextual — the two application-visible telemetry facts (absolute temperature and
/// power draw) are never described as "headroom". <see cref="AppendPerformanceContext"/> only carries
/// factual context from an Advanced Performance result's own limitation classification — it never
/// recommends or applies tuning.
/// </summary>
public static class OptimizationOpportunityRules
{
    /// <summary>
    /// Share of total VRAM in use at or above which a high-usage opportunity is added. For example,
    /// 7.4 GB used of 8 GB is 92.5% and qualifies.
    /// </summary>
    private const double HighVramUsagePercent = 90;

    /// <summary>Power usage at or above this share of the configured power limit suggests the GPU is using its budget.</summary>
    private const double HighPowerRatioPercent = 90;

    /// <summary>
    /// Both returned lists are created fresh on each call, and either may be empty. The time value
    /// is used only by the thermal correlation rule.
    /// </summary>
    public static (IReadOnlyList<OptimizationOpportunity> Opportunities, IReadOnlyList<string> Unknowns) Evaluate(
        GpuTelemetrySnapshot telemetry,
        PerformanceLimitation? performanceContext,
        CudaCapabilityInfo cuda,
        RocmCapabilityInfo rocm,
        DriverHealthStatus? gpuDriverHealth,
        DateTimeOffset now)
    {
        var opportunities = new List<OptimizationOpportunity>();
        var unknowns = new List<string>();

        // The order of these calls sets the order of entries in both lists: performance context
        // first, then VRAM, thermal, power, CUDA, ROCm and driver.
        AppendPerformanceContext(opportunities, unknowns, performanceContext);
        AppendVramPressure(opportunities, unknowns, telemetry);
        AppendThermalCorrelation(opportunities, unknowns, telemetry, now);
        AppendPowerCorrelation(opportunities, unknowns, telemetry);
        AppendCudaObservation(opportunities, cuda);
        AppendRocmObservation(opportunities, rocm);
        AppendDriverObservation(opportunities, gpuDriverHealth);

        // This summary unknown is added on top of any per-metric unknowns recorded above, so a
        // sparse snapshot can yield several unknown lines.
        if (IsTelemetryMostlyUnavailable(telemetry))
        {
            unknowns.Add("GPU telemetry is limited on this system.");
        }

        return (opportunities, unknowns);
    }

    private static void AppendPerformanceContext(List<OptimizationOpportunity> opportunities, List<string> unknowns, PerformanceLimitation? context)
    {
        // A null context matches no case and adds nothing, and None also adds nothing. Unknown is
        // the only value that goes to unknowns. Every other case adds exactly one
        // Possible-confidence observation credited to the Advanced Performance result.
        switch (context)
        {
            case PerformanceLimitation.None:
                break;
            case PerformanceLimitation.Unknown:
                unknowns.Add("Workload pressure could not be determined from the most recent Advanced Performance result.");
                break;
            case PerformanceLimitation.PossibleCpuPressure:
                opportunities.Add(Observation(OptimizationArea.Cpu, "CPU workload pressure was observed during the test.", "Review resolution and application workload before considering hardware tuning.", ConfidenceLevel.Possible, "Advanced Performance result"));
                break;
            case PerformanceLimitation.PossibleGpuPressure:
                opportunities.Add(Observation(OptimizationArea.Gpu, "GPU workload pressure was observed during the test.", "Review resolution and application workload before considering hardware tuning.", ConfidenceLevel.Possible, "Advanced Performance result"));
                break;
            case PerformanceLimitation.PossibleMemoryPressure:
                opportunities.Add(Observation(OptimizationArea.Memory, "Memory pressure was observed during the test.", "Review running applications' memory usage before considering hardware changes.", ConfidenceLevel.Possible, "Advanced Performance result"));
                break;
            case PerformanceLimitation.PossibleVramPressure:
                opportunities.Add(Observation(OptimizationArea.Vram, "VRAM usage was high during the test.", "Review application VRAM usage before considering hardware changes.", ConfidenceLevel.Possible, "Advanced Performance result"));
                break;
            case PerformanceLimitation.PossibleStoragePressure:
                opportunities.Add(Observation(OptimizationArea.Storage, "Storage activity pressure was observed during the test.", "Resolve the storage condition before considering advanced performance tuning.", ConfidenceLevel.Possible, "Advanced Performance result"));
                break;
            case PerformanceLimitation.PossibleThermalLimitation:
                opportunities.Add(Observation(OptimizationArea.Thermal, "Thermal conditions may have limited performance during the test.", "Check that airflow/fans/vents are unobstructed and dust-free.", ConfidenceLevel.Possible, "Advanced Performance result"));
                break;
            case PerformanceLimitation.PossibleDisplayContextLimitation:
                opportunities.Add(Observation(OptimizationArea.Display, "High-resolution or high-refresh-rate display settings can increase GPU workload.", "This is contextual information, not a fault — review display settings only if you want to reduce GPU workload.", ConfidenceLevel.Possible, "Advanced Performance result"));
                break;
            // Mixed is filed under OptimizationArea.Gpu, so anything grouping by area sees it next
            // to GPU pressure.
            case PerformanceLimitation.Mixed:
                opportunities.Add(Observation(OptimizationArea.Gpu, "Multiple resources showed pressure during the test.", "A single tuning change may not address the observed condition.", ConfidenceLevel.Possible, "Advanced Performance result"));
                break;
        }
    }

    private static void AppendVramPressure(List<OptimizationOpportunity> opportunities, List<string> unknowns, GpuTelemetrySnapshot telemetry)
    {
        // Both readings must be reported Available, and the total must be present and positive,
        // which keeps the division below away from zero.
        if (telemetry.VramUsedBytes.Availability != TelemetryAvailability.Available ||
            telemetry.VramTotalBytes.Availability != TelemetryAvailability.Available ||
            !telemetry.VramTotalBytes.Value.HasValue || telemetry.VramTotalBytes.Value.Value <= 0)
        {
            unknowns.Add("VRAM usage could not be measured during this scan.");
            return;
        }

        double usedBytes = telemetry.VramUsedBytes.Value!.Value;
        double totalBytes = telemetry.VramTotalBytes.Value!.Value;
        // Example: 6 442 450 944 bytes used of 8 589 934 592 total gives 75%. That is below the
        // threshold, so nothing is added and no unknown is recorded.
        double usagePercent = usedBytes / totalBytes * 100;

        if (usagePercent >= HighVramUsagePercent)
        {
            // Unlike the Advanced Performance observations, this entry is marked Likely and
            // credits the telemetry source of the used-bytes reading.
            opportunities.Add(new OptimizationOpportunity
            {
                Area = OptimizationArea.Vram,
                Observation = "High VRAM usage was observed during this test.",
                Evidence = $"VRAM used: {usagePercent:0}% of total ({FormatGb(usedBytes)} of {FormatGb(totalBytes)}).",
                Confidence = ConfidenceLevel.Likely,
                Risk = TuningRiskLevel.Safe,
                Recommendation = "Review application VRAM usage before considering hardware changes.",
                Source = telemetry.VramUsedBytes.Source
            });
        }
    }

    /// <summary>
    /// Only a temperature is required. A missing temperature records an unknown, but a correlation
    /// that finds nothing adds neither an opportunity nor an unknown.
    /// </summary>
    private static void AppendThermalCorrelation(List<OptimizationOpportunity> opportunities, List<string> unknowns, GpuTelemetrySnapshot telemetry, DateTimeOffset now)
    {
        if (telemetry.TemperatureCelsius.Availability != TelemetryAvailability.Available || !telemetry.TemperatureCelsius.Value.HasValue)
        {
            unknowns.Add("GPU thermal condition could not be determined.");
            return;
        }

        // Utilization is optional. When it is not Available, null is passed and
        // ThermalCorrelationRules decides what it can conclude from temperature alone.
        double? utilization = telemetry.GpuUtilizationPercent.Availability == TelemetryAvailability.Available
            ? telemetry.GpuUtilizationPercent.Value
            : null;

        // Reuse the existing, single-purpose thermal correlation rule.
        var finding = ThermalCorrelationRules.EvaluateCorrelation(
            new ThermalReading
            {
                Source = ThermalSource.Gpu,
                Celsius = telemetry.TemperatureCelsius.Value,
                Detection = DetectionMethod.Detected
            },
            utilization,
            now);

        if (finding is not null)
        {
            // Evidence and confidence come straight from the finding. The airflow advice is used
            // only when the finding carries no recommendation of its own.
            opportunities.Add(new OptimizationOpportunity
            {
                Area = OptimizationArea.Thermal,
                Observation = "Possible GPU thermal limitation.",
                Evidence = finding.Evidence,
                Confidence = finding.Confidence,
                Risk = TuningRiskLevel.Safe,
                Recommendation = finding.Recommendation ?? "Check that airflow/fans/vents are unobstructed and dust-free.",
                Source = telemetry.TemperatureCelsius.Source
            });
        }
    }

    /// <summary>
    /// Only the limit is checked for a positive value, which keeps the division below away from
    /// zero.
    /// </summary>
    private static void AppendPowerCorrelation(List<OptimizationOpportunity> opportunities, List<string> unknowns, GpuTelemetrySnapshot telemetry)
    {
        if (telemetry.PowerUsageWatts.Availability != TelemetryAvailability.Available ||
            telemetry.PowerLimitWatts.Availability != TelemetryAvailability.Available ||
            !telemetry.PowerLimitWatts.Value.HasValue || telemetry.PowerLimitWatts.Value.Value <= 0)
        {
            unknowns.Add("GPU power behavior could not be determined.");
            return;
        }

        double usageWatts = telemetry.PowerUsageWatts.Value!.Value;
        double limitWatts = telemetry.PowerLimitWatts.Value!.Value;
        // Example: 342 W used against a 350 W limit is about 97.7%, shown as 98%, and crosses the
        // 90% threshold.
        double usagePercent = usageWatts / limitWatts * 100;

        if (usagePercent >= HighPowerRatioPercent)
        {
            opportunities.Add(new OptimizationOpportunity
            {
                Area = OptimizationArea.Gpu,
                // Deliberately phrased as an observation, not a confirmed power limitation: power usage
                // near the configured limit may simply mean the GPU is working hard, which is normal.
                Observation = "GPU power behavior may be limiting performance.",
                Evidence = $"Power usage: {usageWatts:0} W of a {limitWatts:0} W limit ({usagePercent:0}%).",
                Confidence = ConfidenceLevel.Possible,
                Risk = TuningRiskLevel.Safe,
                Recommendation = "This is an observation, not a fault — the power limit is never changed by this product.",
                Source = telemetry.PowerUsageWatts.Source
            });
        }
    }

    /// <summary>
    /// Unlike the telemetry helpers, this adds an entry whether or not CUDA is present, so any
    /// non-null info yields exactly one Compute opportunity. A null argument adds nothing and
    /// records no unknown.
    /// </summary>
    private static void AppendCudaObservation(List<OptimizationOpportunity> opportunities, CudaCapabilityInfo cuda)
    {
        if (cuda is null) return;

        opportunities.Add(new OptimizationOpportunity
        {
            Area = OptimizationArea.Compute,
            Observation = cuda.Available
                ? "CUDA capability was detected."
                : "CUDA was not detected; this does not indicate a GPU problem.",
            Evidence = cuda.Evidence,
            Confidence = cuda.Confidence,
            Risk = TuningRiskLevel.Safe,
            Recommendation = cuda.Available
                ? "CUDA-accelerated applications may run on this GPU, subject to each application's own requirements."
                : "Installing the CUDA Toolkit is only necessary for applications that specifically require it.",
            Source = cuda.Source
        });
    }

    /// <summary>
    /// Follows the same pattern as the CUDA helper, so a run with both capability objects present
    /// produces two Compute entries.
    /// </summary>
    private static void AppendRocmObservation(List<OptimizationOpportunity> opportunities, RocmCapabilityInfo rocm)
    {
        if (rocm is null) return;

        opportunities.Add(new OptimizationOpportunity
        {
            Area = OptimizationArea.Compute,
            Observation = rocm.Available
                ? "ROCm capability was detected."
                : "ROCm was not detected; this does not indicate a GPU fault.",
            Evidence = rocm.Evidence,
            Confidence = rocm.Confidence,
            Risk = TuningRiskLevel.Safe,
            Recommendation = rocm.Available
                ? "ROCm-accelerated applications may run on this GPU, subject to each application's own requirements."
                : "Installing ROCm is only necessary for applications that specifically require it.",
            Source = rocm.Source
        });
    }

    /// <summary>
    /// Only Outdated and UpdateAvailable produce an entry. Null and every other status add nothing
    /// and record no unknown. The status name is interpolated into the evidence text.
    /// </summary>
    private static void AppendDriverObservation(List<OptimizationOpportunity> opportunities, DriverHealthStatus? driverHealth)
    {
        if (driverHealth is DriverHealthStatus.Outdated or DriverHealthStatus.UpdateAvailable)
        {
            opportunities.Add(new OptimizationOpportunity
            {
                Area = OptimizationArea.Driver,
                Observation = "The current graphics driver condition needs attention.",
                Evidence = $"Driver health status: {driverHealth}.",
                Confidence = ConfidenceLevel.Likely,
                Risk = TuningRiskLevel.Safe,
                Recommendation = "Resolve the current graphics driver condition before considering GPU tuning.",
                Source = "Driver Intelligence"
            });
        }
    }

    /// <summary>
    /// Nine fields are counted. With integer division the threshold is 9 / 2 + 1 = 5, so five or
    /// more unavailable fields mark telemetry as limited. CoreClockMHz, MemoryClockMHz and
    /// PerformanceState are read only here.
    /// </summary>
    private static bool IsTelemetryMostlyUnavailable(GpuTelemetrySnapshot t)
    {
        var fields = new[]
        {
            t.GpuUtilizationPercent, t.VramUsedBytes, t.VramTotalBytes,
            t.TemperatureCelsius, t.CoreClockMHz, t.MemoryClockMHz,
            t.PowerUsageWatts, t.PowerLimitWatts, t.PerformanceState
        };

        int unavailable = fields.Count(f => f.Availability != TelemetryAvailability.Available);
        return unavailable >= (fields.Length / 2) + 1; // more than half unavailable
    }

    /// <summary>
    /// Evidence repeats the observation text, so these entries carry no separate measured figure.
    /// </summary>
    private static OptimizationOpportunity Observation(OptimizationArea area, string observation, string recommendation, ConfidenceLevel confidence, string source) => new()
    {
        Area = area,
        Observation = observation,
        Evidence = observation,
        Confidence = confidence,
        Risk = TuningRiskLevel.Safe,
        Recommendation = recommendation,
        Source = source
    };

    /// <summary>
    /// Divides by 1024³, so the value is in binary gigabytes but labelled GB. For example, 8 589
    /// 934 592 bytes prints as "8 GB", and at most one decimal is shown.
    /// </summary>
    private static string FormatGb(double bytes) => $"{bytes / 1_073_741_824.0:0.#} GB";
}
