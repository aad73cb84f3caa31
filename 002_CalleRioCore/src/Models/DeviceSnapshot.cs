namespace CalleRio.Core.Models;

/// <summary>
/// A point-in-time view of the device. Only the network component is
/// optional.
/// </summary>
public sealed class DeviceSnapshot
{
    /// <summary>
    /// Every component except Network is required, so a snapshot can't be built without the seven
    /// core readings.
    /// </summary>
    public required ComponentInfo Processor { get; init; }
    public required ComponentInfo Memory { get; init; }
    public required ComponentInfo Graphics { get; init; }
    public required ComponentInfo Storage { get; init; }
    public required ComponentInfo Motherboard { get; init; }
    public required ComponentInfo Monitor { get; init; }
    public required ComponentInfo OperatingSystem { get; init; }
    public ComponentInfo? Network { get; init; }

    /// <summary>
    /// True when the snapshot holds demo/mock data, so the UI can mark it as
    /// sample data instead of letting it pass as real computer information.
    /// </summary>
    public bool IsMockData { get; init; }

    public DateTimeOffset CapturedAt { get; init; }

    /// <summary>
    /// Yields seven components when Network is null and eight otherwise, always in this fixed
    /// order.
    /// </summary>
    public IEnumerable<ComponentInfo> AllComponents =>
        Network is null
            ? [Processor, Memory, Graphics, Storage, Motherboard, Monitor, OperatingSystem]
            : [Processor, Memory, Graphics, Storage, Motherboard, Monitor, OperatingSystem, Network];
}

/// <summary>
/// A display pair for one component: a label, its value and an optional extra detail.
/// </summary>
public sealed class ComponentInfo
{
    public required string Label { get; init; }
    public required string Value { get; init; }
    public string? Detail { get; init; }
}
