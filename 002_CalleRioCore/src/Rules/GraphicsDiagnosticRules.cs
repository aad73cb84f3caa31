/*
 * Turns graphics adapter data into DiagnosticFinding records in the Graphics category, all tagged
 * with this class's name as Source. It classifies an adapter as integrated or dedicated, and
 * reports on driver state, hardware summary, temperature, utilization, and a dedicated GPU that is
 * not driving the display. Each method depends only on its arguments plus the supplied timestamp,
 * and uses a fixed FindingId per topic. EvaluateHardwareSummary and EvaluateConnectionRisk read an
 * adapter's Classification, which is the same enum that ClassifyGpu returns.
 */
using CalleRio.Core.Models;

namespace CalleRio.Core.Rules;

public static class GraphicsDiagnosticRules
{
    private const string Source = nameof(GraphicsDiagnosticRules);

    /// <summary>
    /// Upper-case name substrings that mark a discrete card. They are checked only after
    /// IntegratedMarkers, so a name containing markers from both lists is classed as integrated.
    /// </summary>
    private static readonly string[] DedicatedMarkers =
    [
        "NVIDIA", "GEFORCE", "QUADRO", "RADEON RX", "RADEON PRO", "RADEON VII", "ARC A", "ARC B",
    ];

    /// <summary>
    /// "MICROSOFT BASIC" makes the generic fallback display adapter count as integrated.
    /// </summary>
    private static readonly string[] IntegratedMarkers =
    [
        "INTEL(R) UHD", "INTEL(R) HD GRAPHICS", "INTEL(R) IRIS", "AMD RADEON(TM) GRAPHICS", "MICROSOFT BASIC",
    ];

    /// <summary>
    /// VRAM thresholds, used only when no name marker matched. 4 GiB (4,294,967,296 bytes) or more
    /// counts as dedicated. Under 512 MiB (536,870,912 bytes) counts as integrated. Anything in
    /// between stays Unknown.
    /// </summary>
    private const long StrongDedicatedVramBytes = 4L * 1024 * 1024 * 1024;
    private const long StrongIntegratedVramBytes = 512L * 1024 * 1024;

    /// <summary>
    /// Name markers decide first, and VRAM is a fallback. For a name with no marker, 8 GiB returns
    /// Dedicated, 256 MiB returns Integrated, and 2 GiB or a null VRAM returns Unknown. Name must
    /// be non-null, because it is upper-cased directly.
    /// </summary>
    public static GpuClassification ClassifyGpu(string name, long? accurateVramBytes)
    {
        var upper = name.ToUpperInvariant();
        if (IntegratedMarkers.Any(upper.Contains))
        {
            return GpuClassification.Integrated;
        }

        if (DedicatedMarkers.Any(upper.Contains))
        {
            return GpuClassification.Dedicated;
        }

        if (accurateVramBytes is { } vram)
        {
            if (vram >= StrongDedicatedVramBytes)
            {
                return GpuClassification.Dedicated;
            }

            if (vram < StrongIntegratedVramBytes)
            {
                return GpuClassification.Integrated;
            }
        }

        return GpuClassification.Unknown;
    }

    /// <summary>
    /// A Microsoft Basic Display Adapter as the active adapter (any case) produces a Critical
    /// finding whatever the driver status says. Otherwise the status only chooses between
    /// Informational and Attention, under the same FindingId.
    /// </summary>
    public static DiagnosticFinding EvaluateDriverState(string activeAdapterName, string? driverStatus, DateTimeOffset now)
    {
        if (activeAdapterName.Contains("Microsoft Basic Display Adapter", StringComparison.OrdinalIgnoreCase))
        {
            return new DiagnosticFinding
            {
                FindingId = "graphics-driver",
                Category = DiagnosticCategory.Graphics,
                Title = "Graphics Driver",
                Description = "Windows may not be using the correct graphics driver.",
                Evidence = "Windows reports the active display adapter as \"Microsoft Basic Display Adapter\".",
                Confidence = ConfidenceLevel.Certain,
                Severity = FindingSeverity.Critical,
                Recommendation = "Check the graphics manufacturer's official driver.",
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source,
            };
        }

        // A null or blank status counts as healthy, the same as "OK" in any case. A value such as
        // "Error" gives Attention and adds a recommendation.
        var driverOk = string.IsNullOrWhiteSpace(driverStatus)
            || string.Equals(driverStatus, "OK", StringComparison.OrdinalIgnoreCase);

        return new DiagnosticFinding
        {
            FindingId = "graphics-driver",
            Category = DiagnosticCategory.Graphics,
            Title = "Graphics Driver",
            Description = driverOk ? "The graphics driver is reporting normally." : "The graphics driver is reporting a problem.",
            Evidence = $"Active display adapter: {activeAdapterName}. Driver status: {driverStatus ?? "not reported"}.",
            Confidence = ConfidenceLevel.Certain,
            Severity = driverOk ? FindingSeverity.Informational : FindingSeverity.Attention,
            Recommendation = driverOk ? null : "Check the graphics manufacturer's official driver.",
            RequiresConfirmation = false,
            Timestamp = now,
            Source = Source,
        };
    }

    /// <summary>
    /// VRAM is shown in GiB with at most one decimal: 2,684,354,560 bytes gives "2.5 GB VRAM". A
    /// null, zero or negative value gives the fallback text instead. Confidence drops to Possible
    /// only when the classification is Unknown.
    /// </summary>
    public static DiagnosticFinding EvaluateHardwareSummary(GpuAdapterInfo adapter, DateTimeOffset now)
    {
        var vramText = adapter.VramBytes is { } vramBytes && vramBytes > 0
            ? $"{vramBytes / (1024.0 * 1024 * 1024):0.#} GB VRAM"
            : "VRAM unable to determine";

        var driverText = adapter.DriverVersion is not null
            ? $"driver {adapter.DriverVersion}"
            : "driver version not reported";

        var classificationText = adapter.Classification switch
        {
            GpuClassification.Integrated => "integrated",
            GpuClassification.Dedicated => "dedicated",
            _ => "type could not be determined",
        };

        return new DiagnosticFinding
        {
            FindingId = "graphics-hardware",
            Category = DiagnosticCategory.Graphics,
            Title = "Graphics Hardware",
            Description = $"{adapter.Name} ({classificationText}).",
            Evidence = $"{vramText}; {driverText}{(adapter.DriverDate is not null ? $" ({adapter.DriverDate})" : string.Empty)}.",
            Confidence = adapter.Classification == GpuClassification.Unknown ? ConfidenceLevel.Possible : ConfidenceLevel.Certain,
            Severity = FindingSeverity.Informational,
            RequiresConfirmation = false,
            Timestamp = now,
            Source = Source,
        };
    }

    /// <summary>
    /// A null reading gives an "unavailable" finding. Otherwise the description is rounded to whole
    /// degrees and the evidence to one decimal: 67.46 gives "67°C" and "67.5°C". No temperature
    /// raises severity above Informational.
    /// </summary>
    public static DiagnosticFinding EvaluateTemperature(double? celsius, DateTimeOffset now)
    {
        if (celsius is null)
        {
            return new DiagnosticFinding
            {
                FindingId = "graphics-temperature",
                Category = DiagnosticCategory.Graphics,
                Title = "Graphics Temperature",
                Description = "Temperature information unavailable.",
                Evidence = "No trustworthy cross-vendor API for GPU temperature is available without vendor-specific software.",
                Confidence = ConfidenceLevel.Possible,
                Severity = FindingSeverity.Informational,
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source,
            };
        }

        return new DiagnosticFinding
        {
            FindingId = "graphics-temperature",
            Category = DiagnosticCategory.Graphics,
            Title = "Graphics Temperature",
            Description = $"Current GPU temperature: {celsius.Value:0}°C.",
            Evidence = $"Reported value: {celsius.Value:0.0}°C.",
            Confidence = ConfidenceLevel.Likely,
            Severity = FindingSeverity.Informational,
            RequiresConfirmation = false,
            Timestamp = now,
            Source = Source,
        };
    }

    /// <summary>
    /// A null sample gives an "undetermined" finding. Otherwise the average and peak are shown as
    /// whole percentages and the duration in seconds with one decimal. Severity stays Informational
    /// for any value.
    /// </summary>
    public static DiagnosticFinding EvaluateUtilization(SampledMetric? sample, DateTimeOffset now)
    {
        if (sample is null)
        {
            return new DiagnosticFinding
            {
                FindingId = "graphics-utilization",
                Category = DiagnosticCategory.Graphics,
                Title = "Graphics Utilization",
                Description = "GPU utilization could not be determined.",
                Evidence = "The \"GPU Engine\" performance counter category was unavailable or reported no active 3D engine instances.",
                Confidence = ConfidenceLevel.Possible,
                Severity = FindingSeverity.Informational,
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source,
            };
        }

        return new DiagnosticFinding
        {
            FindingId = "graphics-utilization",
            Category = DiagnosticCategory.Graphics,
            Title = "Graphics Utilization",
            Description = $"Average GPU utilization: {sample.Average:0}%. Peak: {sample.Peak:0}%.",
            Evidence = $"Sampling: {sample.Duration.TotalSeconds:0.#}s ({sample.SampleCount} samples), sum of Windows \"GPU Engine\" performance counter 3D-engine instances — an observation, not a health judgment.",
            Confidence = ConfidenceLevel.Likely,
            Severity = FindingSeverity.Informational,
            RequiresConfirmation = false,
            Timestamp = now,
            Source = Source,
        };
    }

    /// <summary>
    /// Returns null unless the first dedicated adapter in list order is inactive and some
    /// non-dedicated adapter is active. If the first dedicated adapter is active, null is returned
    /// even when a later dedicated adapter is inactive. For [inactive dedicated, active
    /// integrated], a laptop gets the hybrid finding and anything else gets the connection-risk
    /// finding.
    /// </summary>
    public static DiagnosticFinding? EvaluateConnectionRisk(IReadOnlyList<GpuAdapterInfo> adapters, bool isLikelyLaptop, DateTimeOffset now)
    {
        var dedicated = adapters.FirstOrDefault(a => a.Classification == GpuClassification.Dedicated);
        // Any adapter not classed Dedicated qualifies here, including ones classed Unknown.
        var integrated = adapters.FirstOrDefault(a => a.Classification != GpuClassification.Dedicated && a.IsActive);

        if (dedicated is null || dedicated.IsActive || integrated is null)
        {
            return null;
        }

        // The laptop branch uses a different FindingId and stays Informational, so one call yields
        // at most one of the two findings.
        if (isLikelyLaptop)
        {
            return new DiagnosticFinding
            {
                FindingId = "graphics-hybrid-graphics",
                Category = DiagnosticCategory.Graphics,
                Title = "Hybrid Graphics",
                Description = "This system has both integrated and dedicated graphics. Windows is currently using the integrated graphics to drive the display — this is normal behavior on many laptops (hybrid graphics).",
                Evidence = $"Dedicated GPU detected: {dedicated.Name} (not currently active). Active display adapter: {integrated.Name}. A battery was detected, indicating this is likely a laptop.",
                Confidence = ConfidenceLevel.Possible,
                Severity = FindingSeverity.Informational,
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source,
            };
        }

        return new DiagnosticFinding
        {
            FindingId = "graphics-connection-risk",
            Category = DiagnosticCategory.Graphics,
            Title = "Possible GPU Connection Issue",
            Description = "A dedicated graphics card is installed, but the integrated graphics appear to be driving the display instead.",
            Evidence = $"Dedicated GPU detected: {dedicated.Name} (not currently active). Active display adapter: {integrated.Name}.",
            Confidence = ConfidenceLevel.Possible,
            Severity = FindingSeverity.Attention,
            Recommendation = "If your monitor is connected to the dedicated graphics card, check that the display cable is connected to the GPU's video output rather than the motherboard output.",
            RequiresConfirmation = false,
            Timestamp = now,
            Source = Source,
        };
    }
}
