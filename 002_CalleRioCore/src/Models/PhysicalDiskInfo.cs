namespace CalleRio.Core.Models;

/// <summary>
/// A normalized, locally observable snapshot of one physical storage device along
/// with its volumes and native health metadata when available. This is the core
/// hardware-inventory shape used by the storage service; it deliberately excludes
/// raw Windows disk identifiers, serial numbers, and firmware strings.
/// </summary>
public sealed class PhysicalDiskInfo
{
    public required string DeviceId { get; init; }
    public required string FriendlyName { get; init; }
    public string? Manufacturer { get; init; }
    public required StorageBusType BusType { get; init; }
    public required StorageMediaKind MediaKind { get; init; }
    public required long CapacityBytes { get; init; }
    /// <summary>
    /// Link repeats BusType on its own so it can be read without the owning disk.
    /// </summary>
    public required StorageLinkInfo Link { get; init; }
    /// <summary>
    /// Health is null when native health metadata is unavailable; HealthDetection records how it
    /// was or was not obtained.
    /// </summary>
    public HealthStatus? Health { get; init; }
    public required DetectionMethod HealthDetection { get; init; }
    /// <summary>
    /// Null when no native temperature is reported; no value is invented.
    /// </summary>
    public double? TemperatureCelsius { get; init; }
    /// <summary>
    /// Defaults to an empty list, so a disk without volumes needs no null handling.
    /// </summary>
    public IReadOnlyList<StorageVolumeInfo> Volumes { get; init; } = Array.Empty<StorageVolumeInfo>();
}
