/*
 * Code-behind for the diagnostic category view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace CalleRio.App.Views;

public partial class DiagnosticCategoryView : UserControl
{
    public DiagnosticCategoryView()
    {
        InitializeComponent();
    }
}
