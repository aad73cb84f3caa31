using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Services.Remote;

namespace CalleRio.App.ViewModels;

/// <summary>
/// ViewModel for the Deep Diagnosis (technical) screen. Drives the controlled-deep
/// pipeline (<see cref="IDeepDiagnosisService"/>), publishes the result to the shared run cache so
/// the Dashboard picks it up, and starts syncing it to the remote endpoint without waiting for it.
/// </summary>
public sealed partial class DeepDiagnosisViewModel : ObservableObject
{
    private readonly IDeepDiagnosisService _deepDiagnosisService;
    private readonly IDiagnosticRunCache _runCache;
    private readonly IDeviceSyncService _syncService;
    private readonly IAppLogger _logger;

    private CancellationTokenSource? _cts;

    public DeepDiagnosisViewModel(
        IDeepDiagnosisService deepDiagnosisService,
        IDiagnosticRunCache runCache,
        IDeviceSyncService syncService,
        IAppLogger logger)
    {
        _deepDiagnosisService = deepDiagnosisService;
        _runCache = runCache;
        _syncService = syncService;
        _logger = logger;
    }

    [ObservableProperty]
    private bool isRunning;

    [ObservableProperty]
    private bool includeStorageBenchmark;

    [ObservableProperty]
    private string progressDescription = string.Empty;

    [ObservableProperty]
    private DeepDiagnosisSession? session;

    /// <summary>
    /// Drive letter used for the optional storage throughput test — the system drive (where Windows is
    /// installed), so the benchmark measures the boot drive.
    /// </summary>
    public string StorageBenchmarkDriveLetter =>
        Path.GetPathRoot(Environment.SystemDirectory)?.TrimEnd('\\') ?? "C:";

    [RelayCommand(CanExecute = nameof(CanRun))]
    private async Task RunAsync()
    {
        IsRunning = true;
        Session = null;
        ProgressDescription = string.Empty;
        // A fresh source per run; Cancel only reaches the run currently in progress.
        _cts = new CancellationTokenSource();

        try
        {
            // Progress is created here on the UI thread, so its callback updates
            // ProgressDescription on that thread.
            var progress = new Progress<DeepDiagnosisProgress>(p => ProgressDescription = p.Description);
            var result = await _deepDiagnosisService.RunAsync(
                IncludeStorageBenchmark,
                IncludeStorageBenchmark ? StorageBenchmarkDriveLetter : null,
                progress,
                _cts.Token);
            Session = result;

            // A session may carry no result; then nothing is cached or synced and the previous
            // cached run stays.
            if (result.Result is not null)
            {
                _runCache.Set(result.Result);
                // Not awaited, so a slow or failing sync does not hold the screen in the running
                // state.
                _syncService.SyncDiagnosticRunAsync(result.Result, "DeepDiagnosis");
            }
        }
        catch (Exception ex)
        {
            // Failures are logged and swallowed; Session stays null from the reset above.
            _logger.Error(ex, "Deep Diagnosis run failed unexpectedly.");
        }
        finally
        {
            IsRunning = false;
            // Cleared so a late Cancel call after the run has ended does nothing.
            _cts = null;
            RunCommand.NotifyCanExecuteChanged();
            CancelCommand.NotifyCanExecuteChanged();
        }
    }

    private bool CanRun() => !IsRunning;

    [RelayCommand(CanExecute = nameof(CanCancel))]
    private void Cancel() => _cts?.Cancel();

    private bool CanCancel() => IsRunning;

    /// <summary>
    /// Run and Cancel availability both depend on IsRunning, so both are re-evaluated on every
    /// change.
    /// </summary>
    partial void OnIsRunningChanged(bool value)
    {
        RunCommand.NotifyCanExecuteChanged();
        CancelCommand.NotifyCanExecuteChanged();
    }
}
