/*
 * Runs a timed bottleneck analysis for one of three preset durations, feeding progress
 * descriptions into a bindable string and storing the final session. Each run gets its own
 * cancellation source: it is created at the start, can be signalled through the Cancel command,
 * and is disposed and cleared in finally. IsRunning decides whether Run or Cancel is enabled.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;

namespace CalleRio.App.ViewModels;

public partial class BottleneckAnalysisViewModel : ObservableObject
{
    private readonly IBottleneckAnalysisService _bottleneckAnalysisService;
    private readonly IAppLogger _logger;
    private CancellationTokenSource? _cts;

    public BottleneckAnalysisViewModel(IBottleneckAnalysisService bottleneckAnalysisService, IAppLogger logger)
    {
        _bottleneckAnalysisService = bottleneckAnalysisService;
        _logger = logger;
    }

    /// <summary>
    /// These are durations in seconds; the default selection of 10 matches the first entry.
    /// </summary>
    public IReadOnlyList<int> AvailableDurationsSeconds { get; } = [10, 30, 60];

    [ObservableProperty]
    private int selectedDurationSeconds = 10;

    [ObservableProperty]
    private bool isRunning;

    [ObservableProperty]
    private string progressDescription = string.Empty;

    [ObservableProperty]
    private BottleneckAnalysisSession? session;

    [RelayCommand(CanExecute = nameof(CanRun))]
    private async Task RunAsync()
    {
        IsRunning = true;
        // The previous session and progress are cleared so stale output is not shown during a new
        // run.
        Session = null;
        ProgressDescription = string.Empty;
        _cts = new CancellationTokenSource();
        try
        {
            // Progress<T> posts each report to the context captured when it was created, so
            // ProgressDescription changes there.
            var progress = new Progress<BottleneckAnalysisProgress>(p => ProgressDescription = p.Description);
            // A selection of 30 becomes a 30-second TimeSpan. If the run throws, including through
            // cancellation, the catch logs it and Session stays null.
            Session = await _bottleneckAnalysisService.RunAsync(TimeSpan.FromSeconds(SelectedDurationSeconds), progress, _cts.Token).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Bottleneck analysis run failed unexpectedly.");
        }
        finally
        {
            IsRunning = false;
            // Disposed and cleared so Cancel becomes a no-op once the run is over.
            _cts.Dispose();
            _cts = null;
            // The requery runs again after _cts is cleared, on top of the one from
            // OnIsRunningChanged.
            RunCommand.NotifyCanExecuteChanged();
            CancelCommand.NotifyCanExecuteChanged();
        }
    }

    private bool CanRun() => !IsRunning;

    [RelayCommand(CanExecute = nameof(CanCancel))]
    private void Cancel() => _cts?.Cancel();

    private bool CanCancel() => IsRunning;

    partial void OnIsRunningChanged(bool value)
    {
        RunCommand.NotifyCanExecuteChanged();
        CancelCommand.NotifyCanExecuteChanged();
    }
}
