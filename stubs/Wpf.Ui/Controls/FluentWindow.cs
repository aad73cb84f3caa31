// Stand-in for the WPF-UI library's FluentWindow (WPF-UI is not served here): a plain WPF Window.
using System.Windows;

namespace Wpf.Ui.Controls;

/// <summary>
/// The window root the App's windows derive from; it adds nothing to <see cref="Window"/>.
/// </summary>
public class FluentWindow : Window
{
}
