namespace CalleRio.Core.Models;

/// <summary>
/// Normalized local identity and health inputs consumed by the tuning
/// intelligence layer. Only honest inputs are represented; no marketed clocks
/// or fabricated firmware/diagnostic values.
/// </summary>
public sealed class TuningEvidence
{
    public string? CpuName { get; init; }
    /// <summary>
    /// Optional because only locally reported values are used; an absent clock stays null rather
    /// than a marketed figure.
    /// </summary>
    public uint? CpuMaxClockMHz { get; init; }
    public string? GpuName { get; init; }
    public required GpuClassification GpuClassification { get; init; }
    /// <summary>
    /// Required but may be empty when no modules were reported; each module's fields may still be
    /// unknown.
    /// </summary>
    public required IReadOnlyList<RamModuleInfo> RamModules { get; init; }
    public required SystemFormFactor FormFactor { get; init; }
    public required ManufacturerIdentification Manufacturer { get; init; }
    /// <summary>
    /// Thermal inputs are always present, with the unknown case carried inside ThermalReading
    /// rather than as null.
    /// </summary>
    public required ThermalReading CpuThermal { get; init; }
    public required ThermalReading GpuThermal { get; init; }
    public required ThermalReading StorageThermal { get; init; }
    public BiosHealthStatus? BiosHealth { get; init; }
    public DriverHealthStatus? GpuDriverHealth { get; init; }
    public PerformanceLimitation? BottleneckContext { get; init; }
    public required bool StorageHasAttention { get; init; }
}
