/*
 * Backs one startup item card, whose Disable and Restore commands call the startup service and
 * keep its outcome in Result. When the service reports a change, Item is replaced by a copy with
 * the new state and CanDisable flag. Both CanExecute predicates read Item and IsApplying, so the
 * commands are re-queried after every operation.
 */
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;

namespace CalleRio.App.ViewModels;

// Backs one startup item card. Binds directly to the startup service for disable/restore.
// Restore is only offered once the item has been disabled.
public partial class StartupItemCardViewModel : ObservableObject
{
    private readonly IStartupOptimizationService _service;

    [ObservableProperty]
    private StartupItemInfo item;

    [ObservableProperty]
    private bool isExpanded;

    [ObservableProperty]
    private bool isApplying;

    [ObservableProperty]
    private OptimizationResult? result;

    /// <param name="item">The startup item this card represents.</param>
    /// <param name="service">The service that backs Disable/Restore.</param>
    public StartupItemCardViewModel(StartupItemInfo item, IStartupOptimizationService service)
    {
        // Sets the field directly, so construction raises no change notification.
        this.item = item;
        _service = service;
    }

    [RelayCommand]
    private void ToggleReview() => IsExpanded = !IsExpanded;

    [RelayCommand(CanExecute = nameof(CanDisable))]
    private async Task DisableAsync()
    {
        IsApplying = true;
        try
        {
            // Uses CancellationToken.None, so the card cannot cancel the call.
            var outcome = await _service.DisableAsync(Item.Id, CancellationToken.None).ConfigureAwait(true);
            Result = outcome;
            // Result is stored either way; Item changes only when the service reports a change.
            if (outcome.Changed)
            {
                Item = WithState(Item, StartupItemState.Disabled, canDisable: false);
            }
        }
        finally
        {
            IsApplying = false;
            // Runs even if the service throws, so the buttons reflect the final Item and
            // IsApplying; the exception still propagates.
            NotifyCommands();
        }
    }

    /// <summary>
    /// All three must hold: the item allows disabling, nothing is in flight, and it is currently
    /// Enabled.
    /// </summary>
    private bool CanDisable() => Item.CanDisable && !IsApplying && Item.State == StartupItemState.Enabled;

    [RelayCommand(CanExecute = nameof(CanRestore))]
    private async Task RestoreAsync()
    {
        IsApplying = true;
        try
        {
            var outcome = await _service.RestoreAsync(Item.Id, CancellationToken.None).ConfigureAwait(true);
            Result = outcome;
            if (outcome.Changed)
            {
                // Only optional items get Disable offered again after a restore.
                Item = WithState(
                    Item,
                    StartupItemState.Enabled,
                    canDisable: Item.Classification == StartupItemClassification.Optional);
            }
        }
        finally
        {
            IsApplying = false;
            NotifyCommands();
        }
    }

    /// <summary>
    /// Unlike CanDisable, this ignores Item.CanDisable; a Disabled state alone is enough.
    /// </summary>
    private bool CanRestore() => !IsApplying && Item.State == StartupItemState.Disabled;

    private void NotifyCommands()
    {
        DisableCommand.NotifyCanExecuteChanged();
        RestoreCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Builds a new instance copying every listed field except State and CanDisable, leaving the
    /// original untouched.
    /// </summary>
    private static StartupItemInfo WithState(
        StartupItemInfo original, StartupItemState state, bool canDisable)
    {
        return new StartupItemInfo
        {
            Id = original.Id,
            Name = original.Name,
            PublisherOrCompany = original.PublisherOrCompany,
            Command = original.Command,
            ResolvedExecutablePath = original.ResolvedExecutablePath,
            Source = original.Source,
            Classification = original.Classification,
            State = state,
            CanDisable = canDisable,
        };
    }
}
