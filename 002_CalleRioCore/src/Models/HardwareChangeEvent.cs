namespace CalleRio.Core.Models;

/// <summary>
/// A single detected change to a tracked hardware component type.
/// </summary>
public sealed class HardwareChangeEvent
{
    /// <summary>
    /// Only the stated component types are tracked.
    /// </summary>
    public required HardwareComponentType ComponentType { get; init; }

    /// <summary>The stored (previously-known) value, for display in the change notice.</summary>
    public required string PreviousValue { get; init; }

    /// <summary>The freshly detected value.</summary>
    public required string NewValue { get; init; }

    /// <summary>
    /// DetectionSource records where the new value came from.
    /// </summary>
    public required DateTimeOffset DetectedAt { get; init; }
    public required string DetectionSource { get; init; }
}
