/*
 * Maps an ActivationState value to a fixed English status string for one-way WPF bindings, and it
 * cannot convert back.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using CalleRio.Core.Models;

namespace CalleRio.App.Converters;

/// <summary>
/// Converts an <see cref="ActivationState"/> into its display label.
/// </summary>
public sealed class ActivationStateToLabelConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Any value outside the five listed states, including null or a non-enum object, falls
        // through to "Not activated".
        return value switch
        {
            ActivationState.Activated => "Activated",
            ActivationState.ActivatedOffline => "Activated (offline)",
            ActivationState.Activating => "Activating…",
            ActivationState.Failed => "Activation failed",
            ActivationState.Expired => "Activation expired",
            _ => "Not activated"
        };
    }

    /// <summary>
    /// This throws on every call, so bindings that use this converter must be OneWay or OneTime.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
