/*
 * Translates a TuningCapabilityType into a readable name for one-way WPF bindings. It covers CPU,
 * GPU and memory settings, fan controls and undervolting, and each listed member maps to one fixed
 * English phrase. The converter keeps no state and ignores the culture and parameter arguments.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using CalleRio.Core.Models;

namespace CalleRio.App.Converters;

public sealed class TuningCapabilityTypeToLabelConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Labels spell out the abbreviations in member names, so CpuBaseClock becomes "CPU Base
        // Clock" and Undervolt becomes "Undervolting"; any unlisted value shows its ToString text,
        // and null gives an empty string.
        return value switch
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
            TuningCapabilityType.MemoryXmpProfile => "Memory XMP Profile",
            TuningCapabilityType.MemoryExpoProfile => "Memory EXPO Profile",
            TuningCapabilityType.MemoryVoltage => "Memory Voltage",
            TuningCapabilityType.CpuFanControl => "CPU Fan Control",
            TuningCapabilityType.GpuFanControl => "GPU Fan Control",
            TuningCapabilityType.SystemFanControl => "System Fan Control",
            TuningCapabilityType.Undervolt => "Undervolting",
            _ => value?.ToString() ?? string.Empty
        };
    }

    /// <summary>
    /// This throws on every call, so bindings must not send a label back to the source through this
    /// converter.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
