/*
 * Code-behind for the activation window; it only loads its XAML layout.
 */
using Wpf.Ui.Controls;

namespace CalleRio.App.Views;

public partial class ActivationWindow : FluentWindow
{
    public ActivationWindow()
    {
        InitializeComponent();
    }
}
