/*
 * Bundles the tuning capabilities found at one evaluation time with the context they were judged
 * against: form factor, OEM identity and its confidence, thermals, BIOS and GPU driver health,
 * bottleneck and storage attention.
 */
namespace CalleRio.Core.Models;

/// <summary>
/// Per-capability advisory profile for tuning intelligence.
/// </summary>
public sealed class PlatformCapabilityProfile
{
    public required IReadOnlyList<TuningCapability> Capabilities { get; init; }

    public required SystemFormFactor FormFactor { get; init; }
    public string? OemManufacturer { get; init; }
    public required ConfidenceLevel OemConfidence { get; init; }

    public required ThermalReading CpuThermal { get; init; }
    public required ThermalReading GpuThermal { get; init; }
    public required ThermalReading StorageThermal { get; init; }

    public BiosHealthStatus? BiosHealth { get; init; }
    public DriverHealthStatus? GpuDriverHealth { get; init; }
    public PerformanceLimitation? BottleneckContext { get; init; }
    public required bool StorageHasAttention { get; init; }
    public required DateTimeOffset EvaluatedAt { get; init; }

    /// <summary>
    /// Scans in list order and returns the first capability of that type; a duplicate type is never
    /// reached. Returns null when none matches.
    /// </summary>
    public TuningCapability? Find(TuningCapabilityType type) =>
        Capabilities.FirstOrDefault(c => c.CapabilityType == type);
}
