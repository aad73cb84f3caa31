/*
 * Picks a theme brush from the application resources for each TuningRiskLevel, so risk indicators
 * use colors from the shared resource dictionary.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using CalleRio.Core.Models;

namespace CalleRio.App.Converters;

public sealed class TuningRiskLevelToBrushConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // High and Extreme share the critical brush, and unlisted values and null get the faint
        // ink brush. Lookups read Application.Current.Resources each time a value converts, so
        // these keys must be defined at application level.
        return value switch
        {
            TuningRiskLevel.Safe => Application.Current.Resources["BrushGood"],
            TuningRiskLevel.Low => Application.Current.Resources["BrushCyan"],
            TuningRiskLevel.Medium => Application.Current.Resources["BrushAttention"],
            TuningRiskLevel.High or TuningRiskLevel.Extreme => Application.Current.Resources["BrushCritical"],
            _ => Application.Current.Resources["BrushInkFaint"]
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
