namespace CalleRio.Core.Models;

/// <summary>
/// A locally observable snapshot of a physical RAM module, normalized from Win32_PhysicalMemory
/// WMI data. Every field is nullable because Windows reports many
/// of these attributes as unknown depending on firmware and manufacturer support.
/// </summary>
public sealed class RamModuleInfo
{
    /// <summary>
    /// Null means Windows reported the attribute as unknown, not that the module has zero capacity
    /// or speed.
    /// </summary>
    public long? CapacityBytes { get; init; }
    public uint? RatedSpeedMTs { get; init; }
    /// <summary>
    /// Configured speed can differ from the rated speed, so both are kept rather than one derived
    /// from the other.
    /// </summary>
    public uint? ConfiguredSpeedMTs { get; init; }
    public string? Manufacturer { get; init; }
    public string? PartNumber { get; init; }
    public string? DeviceLocator { get; init; }
}
