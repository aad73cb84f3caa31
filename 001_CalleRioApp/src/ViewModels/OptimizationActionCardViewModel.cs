/*
 * Wraps one optimization action for display, with an expandable review section and an optional
 * apply handler. Applying runs the handler once, stores its outcome in Result and turns any
 * exception into a Failed result. The apply command is available only while a handler exists,
 * nothing is applying and the last result is not Success, so a failed run can be retried.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CalleRio.Core.Models;

namespace CalleRio.App.ViewModels;

/// <summary>
/// Display wrapper for a single allowlisted optimization action.
/// </summary>
public partial class OptimizationActionCardViewModel : ObservableObject
{
    private readonly Func<CancellationToken, Task<OptimizationResult>>? _applyHandler;

    [ObservableProperty]
    private bool isExpanded;

    [ObservableProperty]
    private bool isApplying;

    [ObservableProperty]
    private OptimizationResult? result;

    public OptimizationActionCardViewModel(
        OptimizationAction action,
        Func<CancellationToken, Task<OptimizationResult>>? applyHandler)
    {
        Action = action;
        _applyHandler = applyHandler;
    }

    public OptimizationAction Action { get; }

    public bool HasApplyHandler => _applyHandler is not null;

    [RelayCommand]
    private void ToggleReview() => IsExpanded = !IsExpanded;

    [RelayCommand(CanExecute = nameof(CanApply))]
    private async Task ApplyAsync()
    {
        if (_applyHandler is null)
        {
            return;
        }

        IsApplying = true;
        try
        {
            // The handler gets CancellationToken.None, so a running apply cannot be cancelled from
            // this card.
            Result = await _applyHandler(CancellationToken.None).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            // A handler that throws (an IO error, for example) is shown as a failed result, which
            // also leaves the action open for a retry.
            Result = new OptimizationResult
            {
                ActionId = Action.Id,
                Status = OptimizationResultStatus.Failed,
                Error = ex.Message,
                Timestamp = DateTimeOffset.Now,
            };
        }
        finally
        {
            IsApplying = false;
            // Re-evaluates CanApply now that Result holds the new status; a Success result keeps
            // the command disabled from here on.
            ApplyCommand.NotifyCanExecuteChanged();
        }
    }

    private bool CanApply() =>
        HasApplyHandler && !IsApplying && Result?.Status != OptimizationResultStatus.Success;

    partial void OnIsApplyingChanged(bool value) => ApplyCommand.NotifyCanExecuteChanged();
}
