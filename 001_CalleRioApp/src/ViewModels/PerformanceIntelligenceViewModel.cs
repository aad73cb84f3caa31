/*
 * Runs a timed performance observation chosen from 10, 30 or 60 seconds, shows its progress and
 * result, and keeps a history of finished sessions together with a comparison of the last two. The
 * constructor loads the stored history synchronously and starts loading the device snapshot in the
 * background. A run that completes with a result is appended to the history store, and the history
 * is then read back. The comparison is rebuilt from that history, and the metrics are handed to
 * the sync service without waiting for it. The Run and Cancel commands switch on IsRunning, and a
 * run shares its CancellationTokenSource with Cancel through _cts.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Core.Rules;
using CalleRio.Services.Remote;

namespace CalleRio.App.ViewModels;

/// <summary>
/// View model for the Advanced Performance window.
/// Drives the performance observation session.
/// </summary>
public partial class PerformanceIntelligenceViewModel : ObservableObject
{
    private readonly IPerformanceIntelligenceService _performanceIntelligenceService;
    private readonly IPerformanceHistoryStore _historyStore;
    private readonly IDeviceSnapshotProvider _snapshotProvider;
    private readonly IDeviceSyncService _syncService;
    private readonly IAppLogger _logger;
    /// <summary>
    /// Set only while a run is in progress and cleared in its finally block; Cancel reads it with a
    /// null check because it may already be gone.
    /// </summary>
    private CancellationTokenSource? _cts;

    public IReadOnlyList<int> AvailableDurationsSeconds { get; } = [10, 30, 60];

    [ObservableProperty] private int selectedDurationSeconds = 10;

    /// <summary>
    /// Each change re-evaluates both commands, so Run and Cancel are never enabled together.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(RunCommand))]
    [NotifyCanExecuteChangedFor(nameof(CancelCommand))]
    private bool isRunning;

    [ObservableProperty] private string progressDescription = string.Empty;
    [ObservableProperty] private PerformanceSession? session;
    [ObservableProperty] private DeviceSnapshot? snapshot;
    [ObservableProperty] private bool isLoadingSnapshot;
    [ObservableProperty] private IReadOnlyList<PerformanceHistoryEntry> history = System.Array.Empty<PerformanceHistoryEntry>();
    [ObservableProperty] private PerformanceComparisonResult? comparison;

    public PerformanceIntelligenceViewModel(
        IPerformanceIntelligenceService performanceIntelligenceService,
        IPerformanceHistoryStore historyStore,
        IDeviceSnapshotProvider snapshotProvider,
        IDeviceSyncService syncService,
        IAppLogger logger)
    {
        _performanceIntelligenceService = performanceIntelligenceService;
        _historyStore = historyStore;
        _snapshotProvider = snapshotProvider;
        _syncService = syncService;
        _logger = logger;
        // The comparison stays null until the store holds at least two entries.
        History = _historyStore.GetHistory();
        Comparison = BuildComparison(History);
        // Not awaited, so the view model is usable before the snapshot arrives; LoadSnapshotAsync
        // catches and logs its own failures.
        _ = LoadSnapshotAsync();
    }

    [RelayCommand(CanExecute = nameof(CanRun))]
    private async Task RunAsync()
    {
        IsRunning = true;
        Session = null;
        ProgressDescription = string.Empty;
        _cts = new CancellationTokenSource();

        try
        {
            // Progress<T> captures the current synchronization context, so when this is created on
            // the UI thread the description updates are posted back to that thread.
            var progress = new System.Progress<PerformanceSessionProgress>(p => ProgressDescription = p.Description);

            var duration = System.TimeSpan.FromSeconds(SelectedDurationSeconds);
            var result = await _performanceIntelligenceService.RunAsync(duration, progress, _cts.Token);
            Session = result;

            // Only completed sessions with a result are stored and synced; cancelled or unfinished
            // sessions are shown in Session but leave the history unchanged.
            if (result is { State: PerformanceSessionState.Completed, Result: not null })
            {
                // Persist for history / future comparison.
                var res = result.Result;
                _historyStore.Append(ToHistoryEntry(res));
                History = _historyStore.GetHistory();
                Comparison = BuildComparison(History);
                // The start time is derived as EvaluatedAt minus the observed duration, so an
                // evaluation at 12:00:30 after 30 seconds gives 12:00:00. The task is discarded,
                // so the run ends without waiting for the sync.
                _ = _syncService.SyncPerformanceSessionAsync(
                    "PerformanceIntelligence",
                    res.EvaluatedAt - res.Observation.Duration,
                    res.EvaluatedAt,
                    BuildObservations(res));
            }
        }
        catch (System.Exception ex)
        {
            // Every exception is logged here and not rethrown, including one raised by
            // cancellation, so the command never faults. Session stays null in that case because
            // it was cleared before the await.
            _logger.Error(ex, "Advanced Performance run failed unexpectedly.");
        }
        finally
        {
            // The CancellationTokenSource is dropped here, so a later Cancel does nothing until
            // the next run creates a new one.
            IsRunning = false;
            _cts = null;
            RunCommand.NotifyCanExecuteChanged();
            CancelCommand.NotifyCanExecuteChanged();
        }
    }

    private bool CanRun() => !IsRunning;

    [RelayCommand(CanExecute = nameof(CanCancel))]
    private void Cancel()
    {
        _cts?.Cancel();
    }

    private bool CanCancel() => IsRunning;

    private async Task LoadSnapshotAsync()
    {
        IsLoadingSnapshot = true;
        try
        {
            Snapshot = await _snapshotProvider.GetSnapshotAsync();
        }
        catch (System.Exception ex)
        {
            _logger.Error(ex, "Failed to load device snapshot for Advanced Performance.");
        }
        finally
        {
            IsLoadingSnapshot = false;
        }
    }

    /// <summary>
    /// Copies the observation metrics into a flat history record. VRAM usage becomes a percentage
    /// only when the total is positive, which also avoids a division by zero. For example, 2 GiB
    /// used of 8 GiB gives 25.
    /// </summary>
    private static PerformanceHistoryEntry ToHistoryEntry(PerformanceInterpretation result)
    {
        var observation = result.Observation;
        return new PerformanceHistoryEntry
        {
            Timestamp = result.EvaluatedAt,
            DurationRequested = observation.Duration,
            PrimaryLimitation = result.PrimaryLimitation,
            Confidence = result.Confidence,
            CpuAverage = observation.CpuAverage,
            CpuPeak = observation.CpuPeak,
            GpuAverage = observation.GpuAverage,
            GpuPeak = observation.GpuPeak,
            MemoryAvailablePercent = observation.MemoryAvailablePercent,
            VramUsedPercent = observation.VramTotalBytes is > 0 && observation.VramUsedBytes.HasValue
                ? observation.VramUsedBytes.Value / (double)observation.VramTotalBytes.Value * 100
                : null,
            StorageActivityPercent = observation.StorageActivityPercent
        };
    }

    /// <summary>
    /// Metrics with no value are left out instead of being sent as zero. VRAM follows the same rule
    /// as the history entry.
    /// </summary>
    private static IReadOnlyList<(string Metric, double Value, string Unit)> BuildObservations(
        PerformanceInterpretation result)
    {
        var observation = result.Observation;
        var list = new List<(string, double, string)>();

        if (observation.CpuAverage is { } cpuAvg) list.Add(("CpuAveragePercent", cpuAvg, "%"));
        if (observation.CpuPeak is { } cpuPeak) list.Add(("CpuPeakPercent", cpuPeak, "%"));
        if (observation.GpuAverage is { } gpuAvg) list.Add(("GpuAveragePercent", gpuAvg, "%"));
        if (observation.GpuPeak is { } gpuPeak) list.Add(("GpuPeakPercent", gpuPeak, "%"));
        if (observation.MemoryAvailablePercent is { } memAvail) list.Add(("MemoryAvailablePercent", memAvail, "%"));
        if (observation.StorageActivityPercent is { } storage) list.Add(("StorageActivityPercent", storage, "%"));
        if (observation.VramTotalBytes is > 0 && observation.VramUsedBytes.HasValue)
            list.Add(("VramUsedPercent", observation.VramUsedBytes.Value / (double)observation.VramTotalBytes.Value * 100, "%"));

        return list;
    }

    /// <summary>
    /// Compare the two most recent history entries.
    /// Returns <c>null</c> when fewer than two entries are available.
    /// </summary>
    private static PerformanceComparisonResult? BuildComparison(IReadOnlyList<PerformanceHistoryEntry> history)
    {
        if (history.Count < 2) return null;
        // ^2 and ^1 select the second-to-last and the last entries, so the list's order decides
        // which one counts as the earlier entry.
        return PerformanceComparisonRules.Compare(history[^2], history[^1]);
    }
}
