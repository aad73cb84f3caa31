/*
 * Turns a platform capability profile into a tuning result of plain-language recommendations,
 * unknowns and a one-line summary, without changing anything on the system. Evaluate reads each
 * signal in turn (temperatures, firmware health, graphics driver health, storage, observed
 * workload pressure, form factor, manufacturer confidence and per-setting capability status) and
 * appends a fixed sentence for each condition that holds. A measured high temperature also changes
 * the summary and adds a stronger warning when workload pressure was seen. Both lists are
 * de-duplicated, and the profile's own evaluation time is reused as the result time.
 */
using CalleRio.Core.Models;

namespace CalleRio.Core.Rules;

/// <summary>
/// Conservative, explainable tuning recommendations.
/// </summary>
public static class TuningRecommendationRules
{
    /// <summary>
    /// Inclusive threshold in degrees Celsius for measured CPU and GPU readings; a reading of
    /// exactly 85.0 already counts as high.
    /// </summary>
    private const double HighThermalCelsius = 85.0;

    public static TuningIntelligenceResult Evaluate(PlatformCapabilityProfile profile)
    {
        var recommendations = new List<string>();
        var unknowns = new List<string>();

        bool thermalHigh = IsThermalHigh(profile);
        // True only when neither sensor was measured; if one of the two was measured, no thermal
        // unknown is reported even though the other is unverified.
        bool thermalUnverified = profile.CpuThermal.Detection != DetectionMethod.Measured
                                 && profile.GpuThermal.Detection != DetectionMethod.Measured;

        // The two branches cannot both apply, since a high reading requires at least one measured
        // sensor.
        if (thermalHigh)
        {
            recommendations.Add("Performance tuning is not recommended while thermal conditions are elevated.");
        }
        else if (thermalUnverified)
        {
            unknowns.Add("CPU and GPU temperature could not be measured on this system — thermal safety cannot be confirmed for tuning purposes.");
        }

        // Adds a second, stronger warning when a high temperature coincides with CPU, GPU or mixed
        // pressure; memory-only pressure does not trigger it.
        if (thermalHigh && profile.BottleneckContext is PerformanceLimitation.PossibleCpuPressure
                or PerformanceLimitation.PossibleGpuPressure
                or PerformanceLimitation.Mixed)
        {
            recommendations.Add("Do not increase power limits or clocks while thermal conditions are elevated and workload pressure was observed.");
        }

        if (profile.BiosHealth == BiosHealthStatus.Attention)
        {
            recommendations.Add("Your BIOS/firmware currently needs attention. Review it before considering firmware-dependent tuning.");
        }
        else if (profile.BiosHealth == BiosHealthStatus.Unknown)
        {
            recommendations.Add("BIOS/firmware status could not be determined — firmware-dependent tuning is not recommended until this is resolved.");
        }

        if (profile.GpuDriverHealth is DriverHealthStatus.Attention or DriverHealthStatus.Critical)
        {
            recommendations.Add("Resolve the current graphics driver condition before considering GPU tuning.");
        }

        if (profile.StorageHasAttention)
        {
            recommendations.Add("Resolve the storage condition before considering advanced performance tuning.");
        }

        // Restates the observed pressure; any value not listed in the cases adds nothing.
        switch (profile.BottleneckContext)
        {
            case PerformanceLimitation.PossibleCpuPressure:
                recommendations.Add("CPU workload pressure was observed during the test.");
                break;
            case PerformanceLimitation.PossibleGpuPressure:
                recommendations.Add("GPU workload pressure was observed during the test.");
                break;
            case PerformanceLimitation.PossibleMemoryPressure:
                recommendations.Add("Memory pressure was observed during the test.");
                break;
            case PerformanceLimitation.Mixed:
                recommendations.Add("Multiple resources showed pressure. A single tuning change may not address the observed condition.");
                break;
        }

        if (profile.FormFactor == SystemFormFactor.Laptop)
        {
            recommendations.Add("Advanced hardware tuning is not recommended on this laptop unless a reliable vendor-supported tool confirms otherwise.");
        }
        else if (profile.FormFactor == SystemFormFactor.Unknown)
        {
            unknowns.Add("System form factor (desktop or laptop) could not be determined — laptop-specific restrictions cannot be ruled out.");
        }

        // A manufacturer that is named but identified only at Possible confidence is treated the
        // same as a missing one.
        if (profile.OemManufacturer is null || profile.OemConfidence == ConfidenceLevel.Possible)
        {
            unknowns.Add("System manufacturer could not be confidently identified — OEM-specific restrictions cannot be checked.");
        }

        var xmp = profile.Find(TuningCapabilityType.MemoryXmp);
        var expo = profile.Find(TuningCapabilityType.MemoryExpo);
        // Null-conditional access means a capability absent from the profile never matches; only a
        // Limited status on either memory profile adds the line, and only once.
        if (xmp?.Status == TuningCapabilityStatus.Limited || expo?.Status == TuningCapabilityStatus.Limited)
        {
            recommendations.Add("Your system appears to support a memory performance profile. Activation would require a BIOS/UEFI change.");
        }

        // Each capability with Unknown status becomes one unknown carrying its readable name and
        // the evidence recorded for it.
        foreach (var capability in profile.Capabilities.Where(c => c.Status == TuningCapabilityStatus.Unknown))
        {
            unknowns.Add($"{Describe(capability.CapabilityType)} capability could not be verified: {capability.Evidence}");
        }

        // Distinct drops identical sentences, e.g. two Unknown entries of the same type with the
        // same evidence would otherwise appear twice.
        return new TuningIntelligenceResult
        {
            Profile = profile,
            OverallSummary = BuildOverallSummary(profile, thermalHigh),
            Recommendations = recommendations.Distinct().ToList(),
            Unknowns = unknowns.Distinct().ToList(),
            EvaluatedAt = profile.EvaluatedAt,
        };
    }

    /// <summary>
    /// True when either sensor was measured and read at or above the threshold; an unmeasured
    /// sensor is ignored even if it carries a value, so a GPU value of 92 without measured
    /// detection and a measured CPU at 70 gives false.
    /// </summary>
    private static bool IsThermalHigh(PlatformCapabilityProfile profile) =>
        (profile.CpuThermal.Detection == DetectionMethod.Measured
         && profile.CpuThermal.Celsius is { } cpu && cpu >= HighThermalCelsius)
        || (profile.GpuThermal.Detection == DetectionMethod.Measured
            && profile.GpuThermal.Celsius is { } gpu && gpu >= HighThermalCelsius);

    /// <summary>
    /// A high temperature overrides everything else; otherwise the wording depends only on how many
    /// capabilities are Limited: zero gives the could-not-confirm text, while one or more, say two,
    /// gives the partial-capability text.
    /// </summary>
    private static string BuildOverallSummary(PlatformCapabilityProfile profile, bool thermalHigh)
    {
        if (thermalHigh)
        {
            return "Your system currently shows elevated temperatures. Advanced performance tuning is not recommended until thermal conditions return to normal.";
        }

        var limited = profile.Capabilities.Count(c => c.Status == TuningCapabilityStatus.Limited);
        return limited == 0
            ? "Advanced tuning capability could not be confirmed for the settings this product checks on this system."
            : "Your system shows some capability for advanced performance tuning. Exact support varies by motherboard/vendor and could not be fully verified — review each setting's evidence before considering any change.";
    }

    /// <summary>
    /// Maps each capability type to a readable label for the unknowns list; any value not named
    /// here falls back to its enum name.
    /// </summary>
    private static string Describe(TuningCapabilityType type) => type switch
    {
        TuningCapabilityType.CpuMultiplier => "CPU Multiplier",
        TuningCapabilityType.CpuBaseClock => "CPU Base Clock",
        TuningCapabilityType.CpuVoltage => "CPU Voltage",
        TuningCapabilityType.CpuPowerLimit => "CPU Power Limit",
        TuningCapabilityType.GpuCoreClock => "GPU Core Clock",
        TuningCapabilityType.GpuMemoryClock => "GPU Memory Clock",
        TuningCapabilityType.GpuVoltage => "GPU Voltage",
        TuningCapabilityType.GpuPowerLimit => "GPU Power Limit",
        TuningCapabilityType.GpuFanCurve => "GPU Fan Curve",
        TuningCapabilityType.MemoryFrequency => "Memory Frequency",
        TuningCapabilityType.MemoryXmp => "Memory XMP Profile",
        TuningCapabilityType.MemoryExpo => "Memory EXPO Profile",
        TuningCapabilityType.MemoryVoltage => "Memory Voltage",
        TuningCapabilityType.CpuFanControl => "CPU Fan Control",
        TuningCapabilityType.GpuFanControl => "GPU Fan Control",
        TuningCapabilityType.SystemFanControl => "System Fan Control",
        TuningCapabilityType.Undervolting => "Undervolting",
        _ => type.ToString(),
    };
}
