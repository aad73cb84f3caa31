/*
 * Drives an activation screen with two paths. Key activation needs a key, a name, a mobile number
 * and consent. Offline registration needs only a name, with an optional mobile number. Each
 * command validates its input before setting IsBusy, passes a CustomerProfile to the activation
 * service, and then either raises ActivationCompleted or shows the service's error. Generated
 * change notifications make each command re-check whether it can run whenever the inputs it
 * depends on change.
 */
using CalleRio.Core.Abstractions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CalleRio.Core.Models;
using CalleRio.Core.Validation;

namespace CalleRio.App.ViewModels;

public partial class ActivationViewModel : ObservableObject
{
    private readonly IActivationService _activationService;
    private readonly IConsentService _consentService;
    private readonly IAppLogger _logger;

    public ActivationViewModel(IActivationService activationService, IConsentService consentService, IAppLogger logger)
    {
        _activationService = activationService;
        _consentService = consentService;
        _logger = logger;
        // The consent box starts ticked when the current version was already accepted, so
        // CanActivate can pass without the user ticking it again.
        ConsentAccepted = consentService.HasAcceptedCurrentVersion;
    }

    [ObservableProperty] private bool isOfflineMode;
    /// <summary>
    /// IsBusy refreshes both commands, so each one is disabled while either operation runs.
    /// </summary>
    [NotifyCanExecuteChangedFor(nameof(ActivateCommand))]
    [NotifyCanExecuteChangedFor(nameof(RegisterOfflineCommand))]
    [ObservableProperty] private bool isBusy;
    [ObservableProperty] private string errorMessage;

    public event EventHandler? ActivationCompleted;

    [RelayCommand]
    private void SwitchToOffline()
    {
        IsOfflineMode = true;
        ErrorMessage = null;
    }

    [RelayCommand]
    private void SwitchToKey()
    {
        IsOfflineMode = false;
        ErrorMessage = null;
    }

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ActivateCommand))]
    private string activationKey = string.Empty;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ActivateCommand))]
    private string customerName = string.Empty;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ActivateCommand))]
    private string customerMobile = string.Empty;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ActivateCommand))]
    private bool consentAccepted;

    [RelayCommand(CanExecute = nameof(CanActivate))]
    private async Task ActivateAsync()
    {
        // Validation runs before IsBusy is set, so a failed check only sets the error and leaves
        // the commands enabled. The validated name, not the raw text, goes into the profile.
        if (!CustomerInputValidation.TryValidateName(CustomerName, out var name, out var error))
        {
            ErrorMessage = error;
            return;
        }

        if (!CustomerInputValidation.TryNormalizeIndianMobile(CustomerMobile, out var mobile, out error))
        {
            ErrorMessage = error;
            return;
        }

        IsBusy = true;
        try
        {
            ErrorMessage = null;
            // Acceptance is recorded only when the box is ticked and none is stored for the
            // current version. It is written before activation, so it stays stored even if
            // activation then fails.
            if (ConsentAccepted && !_consentService.HasAcceptedCurrentVersion)
                await _consentService.RecordAcceptanceAsync().ConfigureAwait(true);
            var profile = new CustomerProfile { Name = name, Mobile = mobile };
            // ConfigureAwait(true) resumes on the captured context, so the property changes and
            // the event that follow run where the command started.
            var result = await _activationService.ActivateAsync(ActivationKey, profile).ConfigureAwait(true);
            if (result.Succeeded)
                ActivationCompleted?.Invoke(this, EventArgs.Empty);
            else
                ErrorMessage = result.ErrorMessage ?? "Activation failed. Please check the key and try again.";
        }
        finally
        {
            // The finally block resets IsBusy even when a service call throws, which re-enables
            // the commands.
            IsBusy = false;
        }
    }

    /// <summary>
    /// This only checks that fields are not blank. Format rules are applied later, in
    /// ActivateAsync.
    /// </summary>
    private bool CanActivate() =>
        !IsBusy &&
        !string.IsNullOrWhiteSpace(ActivationKey) &&
        !string.IsNullOrWhiteSpace(CustomerName) &&
        !string.IsNullOrWhiteSpace(CustomerMobile) &&
        ConsentAccepted;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(RegisterOfflineCommand))]
    private string offlineName = string.Empty;

    /// <summary>
    /// This field has no command notification because CanRegisterOffline never reads it.
    /// </summary>
    [ObservableProperty] private string offlineMobile = string.Empty;

    [RelayCommand(CanExecute = nameof(CanRegisterOffline))]
    private async Task RegisterOfflineAsync()
    {
        if (!CustomerInputValidation.TryValidateName(OfflineName, out var name, out var error))
        {
            ErrorMessage = error;
            return;
        }

        // A blank mobile leaves this null, so the profile is registered without a number. A
        // non-blank value must pass the same normalization used for key activation.
        string? mobile = null;
        if (!string.IsNullOrWhiteSpace(OfflineMobile))
        {
            if (!CustomerInputValidation.TryNormalizeIndianMobile(OfflineMobile, out mobile, out error))
            {
                ErrorMessage = error;
                return;
            }
        }

        IsBusy = true;
        try
        {
            ErrorMessage = null;
            var profile = new CustomerProfile { Name = name, Mobile = mobile };
            var result = await _activationService.RegisterOfflineAsync(profile).ConfigureAwait(true);
            if (result.Succeeded)
            {
                ActivationCompleted?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                ErrorMessage = result.ErrorMessage ?? "Registration failed. Please try again.";
            }
        }
        finally
        {
            IsBusy = false;
        }
    }

    private bool CanRegisterOffline() => !IsBusy && !string.IsNullOrWhiteSpace(OfflineName);
}
