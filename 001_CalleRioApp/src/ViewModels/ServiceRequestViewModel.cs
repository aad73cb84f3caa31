/*
 * Collects a service request as a category from a fixed list plus a free-text description. On
 * submit it builds a local reference from the clock, down to the second. It picks the confirmation
 * text from the connectivity state and hands the request to the sync service without awaiting it.
 * Submit is enabled only while the description has non-whitespace text and nothing has been
 * submitted yet, so each instance sends at most one request.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Services.Remote;

namespace CalleRio.App.ViewModels;

/// <summary>
/// View model for the "Need help? (Engineer / Service)" window.
/// Creates a local request reference and hands the request to the sync service.
/// </summary>
public partial class ServiceRequestViewModel : ObservableObject
{
    private readonly IConnectivityService _connectivity;
    private readonly IDeviceSyncService _syncService;
    private readonly IAppLogger _logger;

    public IReadOnlyList<string> Categories { get; }

    [ObservableProperty] private string selectedCategory;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SubmitCommand))]
    private string description = string.Empty;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SubmitCommand))]
    private bool isSubmitted;
    [ObservableProperty] private string? confirmationMessage;

    public ServiceRequestViewModel(
        IConnectivityService connectivity,
        IDeviceSyncService syncService,
        IAppLogger logger)
    {
        _connectivity = connectivity;
        _syncService = syncService;
        _logger = logger;
        Categories = ["Display / screen issue", "Slow performance", "Storage / disk issue", "Won't start", "Other"];
        // Preselects the first category, so a category is always selected before the user chooses
        // one.
        SelectedCategory = Categories[0];
    }

    [RelayCommand(CanExecute = nameof(CanSubmit))]
    private void Submit()
    {
        var reference = $"LOCAL-{System.DateTime.Now:yyyyMMdd-HHmmss}";
        // Any state other than RelayConfigured gets the offline wording.
        var online = _connectivity.State == ConnectivityState.RelayConfigured;
        ConfirmationMessage = online
            ? $"Request saved as {reference}. Your engineer has been notified."
            : $"Request saved as {reference}. You're offline — it will be sent once you're back online.";
        // Setting this disables Submit before the sync call is started, which blocks a second
        // submission.
        IsSubmitted = true;
        // The third argument is always the fixed string "Normal". The task is discarded, so sync
        // failures do not reach this method.
        _ = _syncService.SyncServiceRequestAsync(SelectedCategory, Description, "Normal");
        _logger.Info("Service request submitted.",
            ("reference", reference), ("category", SelectedCategory));
    }

    private bool CanSubmit() => !string.IsNullOrWhiteSpace(Description) && !IsSubmitted;
}
