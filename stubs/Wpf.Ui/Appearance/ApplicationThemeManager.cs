// Stand-in for the WPF-UI library's ApplicationThemeManager (WPF-UI is not served here): applying
// a theme changes nothing, so WPF's own light look stays.
using Wpf.Ui.Controls;

namespace Wpf.Ui.Appearance;

public static class ApplicationThemeManager
{
    /// <summary>
    /// Leaves the application's resources as they are: WPF's default look is already light.
    /// </summary>
    public static void Apply(ApplicationTheme applicationTheme, WindowBackdropType backgroundEffect, bool updateAccent)
    {
    }
}
