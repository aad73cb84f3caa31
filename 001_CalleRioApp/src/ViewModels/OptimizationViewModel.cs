/*
 * Loads optimization actions and startup items into bindable collections and records the outcome
 * of applied actions. Scanning awaits both services before it touches any collection. It then
 * rebuilds the category groups in a fixed category order and gives each action card an apply
 * delegate, or null. Applying temp cleanup turns the cleanup totals into a result, appends a
 * history entry, reloads History and starts a device sync. History is also loaded in the
 * constructor. IsScanning gates ScanCommand.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Services.Remote;

namespace CalleRio.App.ViewModels;

// Groups optimization actions by category.
public sealed class OptimizationCategoryGroupViewModel
{
    public required OptimizationCategory Category { get; init; }

    public required IReadOnlyList<OptimizationActionCardViewModel> Actions { get; init; }
}

// Backs the Optimization page. Scan runs the discovery service and loads the startup items.
// Nothing is cleaned or changed until the user presses a card's Apply button; Temp Cleanup is
// the only action wired to execute.
public partial class OptimizationViewModel : ObservableObject
{
    private readonly IOptimizationDiscoveryService _discoveryService;
    private readonly ITempCleanupService _tempCleanupService;
    private readonly IStartupOptimizationService _startupOptimizationService;
    private readonly IOptimizationHistoryStore _historyStore;
    private readonly IDeviceSyncService _syncService;
    private readonly IAppLogger _logger;

    /// <summary>
    /// Cleared and rebuilt on each successful scan; a failed scan leaves the previous groups in
    /// place.
    /// </summary>
    public ObservableCollection<OptimizationCategoryGroupViewModel> CategoryGroups { get; } = new();

    public ObservableCollection<StartupItemCardViewModel> StartupItems { get; } = new();

    public ObservableCollection<OptimizationHistoryEntry> History { get; } = new();

    [ObservableProperty]
    private bool isScanning;

    [ObservableProperty]
    private bool hasScanned;

    public OptimizationViewModel(
        IOptimizationDiscoveryService discoveryService,
        ITempCleanupService tempCleanupService,
        IStartupOptimizationService startupOptimizationService,
        IOptimizationHistoryStore historyStore,
        IDeviceSyncService syncService,
        IAppLogger logger)
    {
        _discoveryService = discoveryService;
        _tempCleanupService = tempCleanupService;
        _startupOptimizationService = startupOptimizationService;
        _historyStore = historyStore;
        _syncService = syncService;
        _logger = logger;
        // Fills History at construction, so past runs show before any scan.
        RefreshHistory();
    }

    /// <summary>
    /// Toolkit-generated hook; CanScan reads IsScanning, so the Scan command must re-query it
    /// whenever the flag flips.
    /// </summary>
    partial void OnIsScanningChanged(bool value) => ScanCommand.NotifyCanExecuteChanged();

    [RelayCommand(CanExecute = nameof(CanScan))]
    private async Task ScanAsync()
    {
        IsScanning = true;
        try
        {
            // ConfigureAwait(true) resumes on the captured context, which the collection updates
            // below rely on.
            var actions = await _discoveryService.DiscoverAsync().ConfigureAwait(true);
            var startupItems = await _startupOptimizationService.GetStartupItemsAsync().ConfigureAwait(true);

            // Clearing happens only after both service calls return, so an exception from either
            // keeps the old results.
            CategoryGroups.Clear();
            // Example: actions in MemoryApps and CleanUp give CleanUp (0) before MemoryApps (4);
            // any category not listed sorts last with key 5.
            foreach (var group in actions.GroupBy(a => a.Category).OrderBy(g => CategoryOrder(g.Key)))
            {
                var groupActions = group
                    .Select(a => new OptimizationActionCardViewModel(a, BuildApplyHandler(a)))
                    .ToList();
                CategoryGroups.Add(new OptimizationCategoryGroupViewModel
                {
                    Category = group.Key,
                    Actions = groupActions,
                });
            }

            StartupItems.Clear();
            // Sorted by Source, then by Name within each source.
            foreach (var item in startupItems.OrderBy(i => i.Source).ThenBy(i => i.Name))
            {
                StartupItems.Add(new StartupItemCardViewModel(item, _startupOptimizationService));
            }

            // Set only on success; a failed scan leaves it as it was.
            HasScanned = true;
        }
        catch (Exception ex)
        {
            // The exception is logged and not rethrown, so the command completes normally.
            _logger.Error(ex, "Optimization scan failed.");
        }
        finally
        {
            // Runs on success and failure alike, and through OnIsScanningChanged re-enables Scan.
            IsScanning = false;
        }
    }

    private bool CanScan() => !IsScanning;

    /// <summary>
    /// Only actions with an implemented execution path get a real apply delegate; every other
    /// card gets none.
    /// </summary>
    private Func<CancellationToken, Task<OptimizationResult>>? BuildApplyHandler(OptimizationAction action)
    {
        // Matched by exact id string; any other id, or a different casing, gets a null delegate.
        return action.Id == "temp-cleanup" ? ApplyTempCleanupAsync : null;
    }

    private async Task<OptimizationResult> ApplyTempCleanupAsync(CancellationToken cancellationToken)
    {
        var cleanup = await _tempCleanupService.CleanUpAsync(cancellationToken).ConfigureAwait(true);

        string before = "Temporary files present in approved locations.";
        // Example: 2_500_000 bytes, 1234 removed, 5 skipped gives "2.5 MB recovered — 1,234 files
        // removed, 5 skipped."; N0 separators follow the current culture.
        string after = $"{FormatBytes(cleanup.BytesRecovered)} recovered — {cleanup.FilesRemoved:N0} files removed, " +
                       $"{cleanup.FilesSkipped:N0} skipped.";

        // Status and Verification are fixed as successful once CleanUpAsync returns; Changed is
        // true only if at least one file was removed. If CleanUpAsync throws, nothing is recorded
        // and the exception reaches the caller.
        var result = new OptimizationResult
        {
            ActionId = "temp-cleanup",
            Status = OptimizationResultStatus.Success,
            BeforeState = before,
            AfterState = after,
            Verification = OptimizationVerificationStatus.Succeeded,
            Changed = cleanup.FilesRemoved > 0,
            RollbackAvailable = false,
            Timestamp = cleanup.CompletedAt,
        };

        _historyStore.Append(new OptimizationHistoryEntry
        {
            Timestamp = result.Timestamp,
            ActionId = result.ActionId,
            Title = "Temporary files cleaned",
            BeforeState = before,
            AfterState = after,
            Status = result.Status,
            RollbackAvailable = false,
        });
        // Reloads the whole list so the new entry appears.
        RefreshHistory();
        // The sync task is discarded, so the result returns without waiting for the sync to
        // finish.
        _ = _syncService.SyncOptimizationHistoryAsync(
            "Temporary files cleaned",
            result.Timestamp,
            before,
            after,
            "Successful",
            rollbackAvailable: false);

        return result;
    }

    private void RefreshHistory()
    {
        History.Clear();
        // Newest first by default.
        foreach (var entry in _historyStore.GetHistory().Reverse())
        {
            History.Add(entry);
        }
    }

    private static int CategoryOrder(OptimizationCategory category) => category switch
    {
        OptimizationCategory.CleanUp => 0,
        OptimizationCategory.Startup => 1,
        OptimizationCategory.DriversUpdates => 2,
        OptimizationCategory.ServicesRuntime => 3,
        OptimizationCategory.MemoryApps => 4,
        _ => 5,
    };

    /// <summary>
    /// Decimal units; anything under 1_000_000 is shown in KB, e.g. 500 gives "0.5 KB", 2_000_000
    /// gives "2 MB" since "0.#" drops a zero fraction.
    /// </summary>
    private static string FormatBytes(long bytes) => bytes switch
    {
        >= 1_000_000_000 => $"{bytes / 1_000_000_000.0:0.#} GB",
        >= 1_000_000 => $"{bytes / 1_000_000.0:0.#} MB",
        _ => $"{bytes / 1_000.0:0.#} KB",
    };
}
