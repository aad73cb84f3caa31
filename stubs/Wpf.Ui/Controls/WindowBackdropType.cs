// Stand-in for the WPF-UI library's WindowBackdropType (WPF-UI is not served here): only the
// member the App uses.
namespace Wpf.Ui.Controls;

/// <summary>
/// The window backdrop effect asked for when a theme is applied.
/// </summary>
public enum WindowBackdropType
{
    Mica
}
