/*
 * Compares two DeviceSnapshots on the Value string of seven components and emits one
 * HardwareChangeEvent for each component that differs. Detail fields are not compared. Every event
 * carries the caller-supplied timestamp, so the result depends only on the inputs.
 */
using CalleRio.Core.Models;

namespace CalleRio.Services.Windows;

/// <summary>
/// Compares two <see cref="DeviceSnapshot"/>s field by field and reports every
/// hardware difference as a <see cref="HardwareChangeEvent"/>. Pure function.
/// </summary>
public static class HardwareChangeDetector
{
    /// <summary>
    /// Stamped into each event's DetectionSource.
    /// </summary>
    private const string Source = "HardwareChangeDetector";

    public static IReadOnlyList<HardwareChangeEvent> Compare(
        DeviceSnapshot previous,
        DeviceSnapshot current,
        DateTimeOffset now)
    {
        var events = new List<HardwareChangeEvent>();

        // The call order fixes the order of the returned events; a new component type is only
        // compared once a line is added here.
        AddIfChanged(events, HardwareComponentType.Processor, previous.Processor.Value, current.Processor.Value, now);
        AddIfChanged(events, HardwareComponentType.Memory, previous.Memory.Value, current.Memory.Value, now);
        AddIfChanged(events, HardwareComponentType.Graphics, previous.Graphics.Value, current.Graphics.Value, now);
        AddIfChanged(events, HardwareComponentType.Storage, previous.Storage.Value, current.Storage.Value, now);
        AddIfChanged(events, HardwareComponentType.Motherboard, previous.Motherboard.Value, current.Motherboard.Value, now);
        AddIfChanged(events, HardwareComponentType.Monitor, previous.Monitor.Value, current.Monitor.Value, now);
        AddIfChanged(events, HardwareComponentType.OperatingSystem, previous.OperatingSystem.Value, current.OperatingSystem.Value, now);

        return events;
    }

    private static void AddIfChanged(
        List<HardwareChangeEvent> events,
        HardwareComponentType type,
        string previousValue,
        string newValue,
        DateTimeOffset now)
    {
        // The comparison is ordinal, so a change in case or whitespace alone counts as a change;
        // two nulls are equal, while null against any text is not.
        if (string.Equals(previousValue, newValue, StringComparison.Ordinal))
        {
            return;
        }

        events.Add(new HardwareChangeEvent
        {
            ComponentType = type,
            PreviousValue = previousValue,
            NewValue = newValue,
            DetectedAt = now,
            DetectionSource = Source
        });
    }
}
