/*
 * Runs the quick PC diagnostic and shows its result. The view starts from the run cache's last
 * result, so earlier output appears at once. Each successful run is stored in that shared cache
 * for other views, logged with its overall status, and sent to device sync under "QuickCheck"
 * without awaiting. Health score visibility needs both the feature flag and a score in the result.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Services.Remote;

namespace CalleRio.App.ViewModels;

public partial class CheckMyPcViewModel : ObservableObject
{
    private readonly IDiagnosticProvider _diagnosticProvider;
    private readonly IDiagnosticRunCache _runCache;
    private readonly IFeatureFlagService _featureFlags;
    private readonly IDeviceSyncService _syncService;
    private readonly IAppLogger _logger;

    public CheckMyPcViewModel(IDiagnosticProvider diagnosticProvider, IDiagnosticRunCache runCache, IFeatureFlagService featureFlags, IDeviceSyncService syncService, IAppLogger logger)
    {
        _diagnosticProvider = diagnosticProvider;
        _runCache = runCache;
        _featureFlags = featureFlags;
        _syncService = syncService;
        _logger = logger;
        // If the cache has no run yet, Result starts as null.
        Result = runCache.Last;
    }

    [ObservableProperty]
    private bool isRunning;

    [ObservableProperty]
    private DiagnosticRunResult? result;

    /// <summary>
    /// The health score is shown only while its feature flag is on and the run computed one.
    /// </summary>
    public bool ShowHealthScore => _featureFlags.IsEnabled(FeatureFlagKeys.HealthScore) && Result?.HealthScore is not null;

    partial void OnIsRunningChanged(bool value)
    {
        // Requerying disables Run while a run is in progress.
        RunCommand.NotifyCanExecuteChanged();
    }

    [RelayCommand(CanExecute = nameof(CanRun))]
    private async Task RunAsync()
    {
        IsRunning = true;
        try
        {
            var result = await _diagnosticProvider.RunAsync().ConfigureAwait(true);
            Result = result;
            // Views that read the cache's last run, such as the BIOS page's Windows status, pick
            // up the new run from here.
            _runCache.Set(result);
            // ShowHealthScore depends on Result but is not generated, so it is raised by hand.
            OnPropertyChanged(nameof(ShowHealthScore));
            _logger.Info("Check My PC run completed.", ("status", result.OverallStatus));
            // The discarded task lets the command finish without waiting for the sync.
            _ = _syncService.SyncDiagnosticRunAsync(result, "QuickCheck");
        }
        catch (Exception ex)
        {
            // On failure, both Result and the cache keep the previous run.
            _logger.Error(ex, "Check My PC run failed.");
        }
        finally
        {
            IsRunning = false;
        }
    }

    private bool CanRun() => !IsRunning;
}
