/*
 * Drives the BIOS panel. A check command fetches firmware details from the inventory service into
 * Result and then starts a history sync without awaiting it. A second command is enabled only
 * while a result exists and no check is running, and it replaces Result with a source-verified
 * copy. Windows Update health is read from the shared diagnostic run cache, and a driver-attention
 * flag comes from the embedded drivers card; change notifications for these derived properties are
 * raised again whenever the cache or the card's inventory changes. A third command opens the
 * result's support link in the shell.
 */
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Core.Rules;
using CalleRio.Services.Remote;

namespace CalleRio.App.ViewModels;

public partial class BiosViewModel : ObservableObject
{
    private readonly IBiosInventoryService _biosInventoryService;
    private readonly IDiagnosticRunCache _runCache;
    private readonly IDeviceSyncService _syncService;
    private readonly IAppLogger _logger;

    public BiosViewModel(IBiosInventoryService biosInventoryService, IDiagnosticRunCache runCache, DriversViewModel driversCard, IDeviceSyncService syncService, IAppLogger logger)
    {
        _biosInventoryService = biosInventoryService;
        _runCache = runCache;
        _syncService = syncService;
        _logger = logger;
        DriversCard = driversCard;
        // These Windows properties read the cache on every get and have no backing field, so a new
        // run stored by another screen reaches bindings only through these notifications.
        runCache.Changed += (_, _) => { OnPropertyChanged(nameof(WindowsStatus)); OnPropertyChanged(nameof(WindowsTopFinding)); };
        DriversCard.PropertyChanged += (_, e) =>
        {
            // Only Inventory changes affect the attention flag and the combined note, so other
            // card property changes are ignored.
            if (e.PropertyName == nameof(DriversViewModel.Inventory))
            {
                OnPropertyChanged(nameof(HasDriverAttention));
                OnPropertyChanged(nameof(CombinedStatusNote));
            }
        };
    }

    public DriversViewModel DriversCard { get; }

    [ObservableProperty]
    private BiosIntelligenceResult? result;

    [ObservableProperty]
    private bool isChecking;

    [ObservableProperty]
    private bool isCheckingSource;

    public HealthStatus? WindowsStatus => GamingCenterRules.StatusFor(_runCache.Last, DiagnosticCategory.WindowsUpdateHealth);
    public DiagnosticFinding? WindowsTopFinding => GamingCenterRules.TopFindingFor(_runCache.Last, DiagnosticCategory.WindowsUpdateHealth);
    /// <summary>
    /// A null inventory counts as no attention; an AttentionCount of 2 gives true and 0 gives
    /// false.
    /// </summary>
    public bool HasDriverAttention => DriversCard.Inventory is not null && DriversCard.Inventory.AttentionCount > 0;

    /// <summary>
    /// The note appears only when firmware is Current and a driver needs attention. Any other
    /// health, or no result, yields null.
    /// </summary>
    public string? CombinedStatusNote => Result?.Health == BiosHealthStatus.Current && HasDriverAttention
        ? "System firmware is current, but a device driver requires attention."
        : null;

    /// <summary>
    /// Both commands test IsChecking in their CanExecute, so both must be requeried whenever it
    /// flips.
    /// </summary>
    partial void OnIsCheckingChanged(bool value)
    {
        CheckBiosInformationCommand.NotifyCanExecuteChanged();
        CheckOfficialSupportCommand.NotifyCanExecuteChanged();
    }

    [RelayCommand(CanExecute = nameof(CanCheck))]
    private async Task CheckBiosInformationAsync()
    {
        IsChecking = true;
        try
        {
            // ConfigureAwait(true) resumes on the captured context, so the setters below raise
            // their change events there.
            Result = await _biosInventoryService.GetInformationAsync().ConfigureAwait(true);
            // CombinedStatusNote depends on Result but is not a generated property, so it is
            // raised by hand.
            OnPropertyChanged(nameof(CombinedStatusNote));
            // Sync runs only after a successful fetch. If the fetch throws, Result keeps its
            // previous value and the catch just logs.
            SyncBiosHistory();
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "BIOS information check failed unexpectedly.");
        }
        finally
        {
            IsChecking = false;
            // Setting Result does not requery this command, so it is refreshed here once a new
            // result may have arrived.
            CheckOfficialSupportCommand.NotifyCanExecuteChanged();
        }
    }

    private bool CanCheck() => !IsChecking;

    [RelayCommand(CanExecute = nameof(CanCheckSource))]
    private void CheckOfficialSupport()
    {
        // This repeats the CanExecute check because the command can still be invoked directly.
        if (Result is null)
        {
            return;
        }

        IsCheckingSource = true;
        try
        {
            // The whole result is replaced with the verified copy, so bindings on Result refresh.
            Result = BiosIntelligenceRules.ApplySourceVerification(Result);
            OnPropertyChanged(nameof(CombinedStatusNote));
        }
        finally
        {
            // The flag is cleared even if verification throws; the exception then leaves the
            // command.
            IsCheckingSource = false;
        }
    }

    private bool CanCheckSource() => Result is not null && !IsChecking && !IsCheckingSource;

    private void SyncBiosHistory()
    {
        if (Result is null)
        {
            return;
        }

        var snapshot = Result.Snapshot;
        // Manufacturer and model prefer the system values and fall back to the baseboard ones when
        // null. The release date is cut to a date, or null when unknown. The enum states are sent
        // as their names. The discarded task means the check does not wait for the sync.
        _ = _syncService.SyncBiosHistoryAsync(
            manufacturer: snapshot.SystemManufacturer ?? snapshot.BaseboardManufacturer,
            model: snapshot.SystemModel ?? snapshot.BaseboardModel,
            version: snapshot.BiosVersionRaw,
            biosDate: snapshot.BiosReleaseDate.HasValue ? DateOnly.FromDateTime(snapshot.BiosReleaseDate.Value) : null,
            uefiState: snapshot.FirmwareMode.ToString(),
            secureBootState: snapshot.SecureBootState.ToString(),
            tpmStatus: snapshot.TpmPresence.ToString());
    }

    [RelayCommand]
    private void OpenOfficialSourcePage()
    {
        var url = Result?.OfficialSource?.SupportUrl;
        // A missing result, source or URL means there is nothing to open.
        if (url is null)
        {
            return;
        }

        try
        {
            // UseShellExecute lets the OS open the URL with its default handler instead of
            // treating it as an executable path.
            _ = Process.Start(new ProcessStartInfo(url.ToString()) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            _logger.Warning("Could not open manufacturer support page.", ("error", ex.Message));
        }
    }
}
