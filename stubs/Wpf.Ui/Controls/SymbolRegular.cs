// Stand-in for the WPF-UI library's SymbolRegular icon enum (WPF-UI is not served here): only the
// named members the App uses; other icons are cast from their code point.
namespace Wpf.Ui.Controls;

/// <summary>
/// An icon, identified by its code point.
/// </summary>
public enum SymbolRegular
{
    Home24,
    Settings24
}
