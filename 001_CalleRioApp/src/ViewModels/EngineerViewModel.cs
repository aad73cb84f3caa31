/*
 * Shows the customer's assigned engineer and lets the user phone them, message them on WhatsApp,
 * or ask for navigation to the service request page. Engineer is read from the customer context at
 * construction and again on each ContextChanged event. Both contact commands pass a URI to the
 * operating system shell and log a warning on failure instead of throwing.
 */
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CalleRio.App.Messages;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;

namespace CalleRio.App.ViewModels;

public partial class EngineerViewModel : ObservableObject
{
    private readonly IAppLogger _logger;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(CallCommand))]
    [NotifyCanExecuteChangedFor(nameof(WhatsAppCommand))]
    private EngineerInfo engineer;

    public EngineerViewModel(ICustomerContext customerContext, IAppLogger logger)
    {
        _logger = logger;
        Engineer = customerContext.Engineer;
        // Assigning through the generated property raises change notification, which also
        // re-queries both commands' CanExecute.
        customerContext.ContextChanged += (_, _) => Engineer = customerContext.Engineer;
    }

    /// <summary>
    /// CanCall is re-checked whenever Engineer changes, so the button follows the context.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanCall))]
    private void Call() => TryOpen($"tel:{Engineer.Phone}");

    /// <summary>
    /// A null Engineer yields false, so the command stays disabled.
    /// </summary>
    private bool CanCall() => Engineer?.HasPhone == true;

    [RelayCommand(CanExecute = nameof(CanWhatsApp))]
    private void WhatsApp()
    {
        // wa.me expects a country code prefix without the leading '+'.
        var digits = new string((Engineer.WhatsAppNumber ?? string.Empty).Where(char.IsDigit).ToArray());
        TryOpen($"https://wa.me/{digits}");
    }

    private bool CanWhatsApp() => Engineer?.HasWhatsApp == true;

    [RelayCommand]
    private void RequestService() =>
        WeakReferenceMessenger.Default.Send(new NavigateRequestMessage("ServiceRequest"));

    private void TryOpen(string uri)
    {
        try
        {
            // UseShellExecute lets the OS pick the registered handler for the tel: or https:
            // scheme rather than treating the URI as an executable path.
            Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            _logger.Warning("Could not launch external handler.", ("uri", uri), ("error", ex.Message));
        }
    }
}
