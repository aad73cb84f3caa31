/*
 * Checks the PC's graphics hardware through a vendor intelligence service and merges that reading
 * with what two other cards already know. A check fetches the raw GPU result, takes the graphics
 * driver's health from the drivers card's inventory and the primary limitation from the
 * performance card's session, then lets GpuVendorIntelligenceRules combine them into Result.
 * Result, IsChecking and NoGpuDetected together decide ShowInitialPrompt, so each of their change
 * hooks re-raises it.
 */
using System.Diagnostics;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.App.ViewModels;

public partial class GpuIntelligenceViewModel : ObservableObject
{
    private readonly IGpuVendorIntelligenceService _service;
    private readonly IAppLogger _logger;

    [ObservableProperty]
    private GpuVendorIntelligenceResult? result;

    [ObservableProperty]
    private bool isChecking;

    [ObservableProperty]
    private bool noGpuDetected;

    public GpuIntelligenceViewModel(
        IGpuVendorIntelligenceService service,
        DriversViewModel driversCard,
        PerformanceIntelligenceViewModel performanceCard,
        IAppLogger logger)
    {
        _service = service;
        _logger = logger;
        DriversCard = driversCard;
        PerformanceCard = performanceCard;
    }

    public DriversViewModel DriversCard { get; }

    public PerformanceIntelligenceViewModel PerformanceCard { get; }

    /// <summary>Shown while no result is available and no check is running.</summary>
    public bool ShowInitialPrompt => Result is null && !NoGpuDetected && !IsChecking;

    [RelayCommand(CanExecute = nameof(CanCheck))]
    private async Task CheckGpuIntelligenceAsync()
    {
        IsChecking = true;
        // Clearing the flag first means a retry after a no-GPU outcome shows the running state
        // instead of the old message.
        NoGpuDetected = false;
        try
        {
            var gpu = await _service.GetIntelligenceAsync().ConfigureAwait(true);
            // A null reading means no GPU was found; Result is cleared so an earlier result is not
            // shown alongside the no-GPU state.
            if (gpu is null)
            {
                Result = null;
                NoGpuDetected = true;
                return;
            }

            // Uses the first Graphics-class device from the drivers card; driverHealth is null if
            // that card has no inventory yet or lists no graphics device.
            var driverHealth = DriversCard.Inventory?.Devices
                .FirstOrDefault(d => d.DeviceClass == DriverDeviceClass.Graphics)?.Health;

            // Null when the performance card has no session or its session has no result yet; the
            // rules then receive null.
            var primaryLimitation = PerformanceCard.Session?.Result?.PrimaryLimitation;

            Result = GpuVendorIntelligenceRules.ApplySessionContext(gpu, primaryLimitation, driverHealth);
        }
        catch (Exception ex)
        {
            // On failure Result keeps whatever it held before this check.
            _logger.Error(ex, "Vendor GPU Intelligence check failed unexpectedly.");
        }
        finally
        {
            IsChecking = false;
        }
    }

    private bool CanCheck() => !IsChecking;

    [RelayCommand]
    private void OpenOfficialSourcePage()
    {
        var url = Result?.OfficialSoftwareSource?.SupportUrl;
        if (url is null)
        {
            return;
        }

        try
        {
            // UseShellExecute hands the URL to the shell so the default browser opens it; a launch
            // failure is logged as a warning instead of propagating.
            Process.Start(new ProcessStartInfo(url.ToString()) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            _logger.Warning("Could not open manufacturer support page.", ("error", ex.Message));
        }
    }

    partial void OnResultChanged(GpuVendorIntelligenceResult? value) =>
        OnPropertyChanged(nameof(ShowInitialPrompt));

    partial void OnIsCheckingChanged(bool value)
    {
        CheckGpuIntelligenceCommand.NotifyCanExecuteChanged();
        OnPropertyChanged(nameof(ShowInitialPrompt));
    }

    partial void OnNoGpuDetectedChanged(bool value) =>
        OnPropertyChanged(nameof(ShowInitialPrompt));
}
