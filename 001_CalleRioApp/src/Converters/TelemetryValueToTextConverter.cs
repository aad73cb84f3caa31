/*
 * Formats a TelemetryValue reading as display text, choosing the unit and rounding from the
 * binding's converter parameter.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using CalleRio.Core.Models;

namespace CalleRio.App.Converters;

public sealed class TelemetryValueToTextConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A reading is shown only if it is a TelemetryValue, its status is Available and its Value
        // is non-null; failing any of these shows "Unavailable".
        if (value is not TelemetryValue telemetry || telemetry.Availability != TelemetryAvailability.Available || telemetry.Value is null)
        {
            return "Unavailable";
        }

        var amount = telemetry.Value.Value;
        return (parameter as string) switch
        {
            "Percent" => $"{amount:0.#}%",
            "Celsius" => $"{amount:0}°C",
            "Watts" => $"{amount:0} W",
            "MHz" => $"{amount:0} MHz",
            "GB" => $"{amount / 1024d / 1024d / 1024d:0.#} GB",
            "PState" => $"P{amount:0}",
            _ => $"{amount:0.##}"
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
