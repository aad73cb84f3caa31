/*
 * Maps each VendorControlType to a short label for one-way bindings, dropping the unit suffix in
 * member names such as CoreClockMHz or VoltageMv.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using CalleRio.Core.Models;

namespace CalleRio.App.Converters;

public sealed class VendorControlTypeToLabelConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // FanPercent shows as "Fan Control", not as a unit; any unlisted value shows its ToString
        // text, and null shows an empty string.
        return value switch
        {
            VendorControlType.CoreClockMHz => "Core Clock",
            VendorControlType.MemoryClockMHz => "Memory Clock",
            VendorControlType.VoltageMv => "Voltage",
            VendorControlType.PowerLimitPercent => "Power Limit",
            VendorControlType.FanPercent => "Fan Control",
            _ => value?.ToString() ?? string.Empty
        };
    }

    /// <summary>
    /// This throws on every call, so a label cannot be converted back into a control type.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
