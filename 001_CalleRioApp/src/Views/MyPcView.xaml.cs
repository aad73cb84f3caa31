/*
 * Code-behind that only loads the view's XAML markup.
 */
using System.Windows.Controls;

namespace CalleRio.App.Views;

public partial class MyPcView : UserControl
{
    public MyPcView()
    {
        InitializeComponent();
    }
}
