// Stand-in for the WPF-UI library's ApplicationTheme (WPF-UI is not served here): only the member
// the App uses.
namespace Wpf.Ui.Appearance;

/// <summary>
/// The application theme asked for when a theme is applied.
/// </summary>
public enum ApplicationTheme
{
    Light
}
