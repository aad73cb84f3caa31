/*
 * Gives each OptimizationArea value a short display label for one-way bindings, writing acronyms
 * such as GPU and VRAM in capitals.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using CalleRio.Core.Models;

namespace CalleRio.App.Converters;

public sealed class OptimizationAreaToLabelConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A value with no label here, such as an unlisted member or a non-enum object, shows its
        // ToString text, and null becomes an empty string rather than null.
        return value switch
        {
            OptimizationArea.Gpu => "GPU",
            OptimizationArea.Vram => "VRAM",
            OptimizationArea.Cpu => "CPU",
            OptimizationArea.Memory => "Memory",
            OptimizationArea.Storage => "Storage",
            OptimizationArea.Display => "Display",
            OptimizationArea.Thermal => "Thermal",
            OptimizationArea.Driver => "Driver",
            OptimizationArea.Compute => "Compute",
            _ => value?.ToString() ?? string.Empty
        };
    }

    /// <summary>
    /// This throws on every call, so no label can be turned back into an area.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
