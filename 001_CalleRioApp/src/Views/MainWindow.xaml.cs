/*
 * Shell window that, whenever its DataContext becomes a ShellViewModel, fills the navigation list
 * from that model's NavItems grouped by Group.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using CalleRio.App.ViewModels;
using Wpf.Ui.Controls;

namespace CalleRio.App.Views;

public partial class MainWindow : FluentWindow
{
    public MainWindow()
    {
        InitializeComponent();
        DataContextChanged += (_, e) =>
        {
            if (e.NewValue is not ShellViewModel vm) return;
            // Wrapping the items in a view lets grouping apply without changing the NavItems
            // collection itself.
            var view = new CollectionViewSource { Source = vm.NavItems }.View;
            view.GroupDescriptions.Add(new PropertyGroupDescription(nameof(NavItemViewModel.Group)));
            NavListBox.ItemsSource = view;
        };
    }
}
