/*
 * Turns a boolean binding value into a WPF Visibility, reading the converter parameter as a string
 * of case-insensitive option words.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CalleRio.App.Converters;

public sealed class BoolToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Anything that is not a boxed true, null included, counts as not visible.
        var visible = value is bool flag && flag;
        var options = parameter as string ?? string.Empty;

        // Inversion runs before the hidden check, so the parameter "Invert,Hidden" turns true into
        // Hidden.
        if (options.Contains("Invert", StringComparison.OrdinalIgnoreCase))
        {
            visible = !visible;
        }

        var hidden = options.Contains("Hidden", StringComparison.OrdinalIgnoreCase);
        // Without "Hidden", a false result collapses the element so it takes no layout space; with
        // it, the space is kept.
        return visible ? Visibility.Visible : hidden ? Visibility.Hidden : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
