/*
 * Describes one navigation entry, including its target and icon.
 */
using System.Windows.Media;
using Wpf.Ui.Controls;

namespace CalleRio.App.ViewModels;

public sealed class NavItemViewModel
{
    public required string Key { get; init; }
    public required string Label { get; init; }
    public required string Group { get; init; }
    public required object Target { get; init; }
    public required SymbolRegular Icon { get; init; }
    public required string IconColorKey { get; init; }
    /// <summary>
    /// Resolved from application resources on every read, so it reflects whatever brush that key
    /// holds at the time.
    /// </summary>
    public Brush IconBrush => (Brush)System.Windows.Application.Current.Resources[IconColorKey];
}
