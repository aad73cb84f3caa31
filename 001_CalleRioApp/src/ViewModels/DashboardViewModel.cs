/*
 * Collects branding, the customer and device context, the latest diagnostic run and a device
 * snapshot into bindable properties, and offers commands that request navigation. The constructor
 * subscribes to the branding, customer-context and run-cache change events and also reads each
 * current value at once, so the view is filled before any event fires. The snapshot load starts
 * without being awaited. Each navigation command only sends a NavigateRequestMessage with a screen
 * key through the default weak-reference messenger.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CalleRio.App.Messages;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;

namespace CalleRio.App.ViewModels;

/// <summary>
/// ViewModel for the Dashboard screen — the non-technical personalised landing view.
/// Navigation between screens is requested by sending a <see cref="NavigateRequestMessage"/>.
/// </summary>
public sealed partial class DashboardViewModel : ObservableObject
{
    private readonly ICustomerContext _customerContext;
    private readonly IDeviceSnapshotProvider _snapshotProvider;
    private readonly IDiagnosticRunCache _runCache;
    private readonly IAppLogger _logger;

    public DashboardViewModel(
        IBrandingProvider branding,
        ICustomerContext customerContext,
        IDeviceSnapshotProvider snapshotProvider,
        IDiagnosticRunCache runCache,
        EngineerViewModel engineerCard,
        IAppLogger logger)
    {
        _customerContext = customerContext;
        _snapshotProvider = snapshotProvider;
        _runCache = runCache;
        _logger = logger;

        EngineerCard = engineerCard;

        Branding = branding.Current;
        branding.BrandingChanged += (_, b) => Branding = b;

        customerContext.ContextChanged += (_, _) => RefreshContext();
        RefreshContext();

        runCache.Changed += (_, _) => LastRun = runCache.Last;
        LastRun = runCache.Last;

        // The task is discarded, but LoadSnapshotAsync catches every exception itself, so a
        // failure is logged rather than left unobserved.
        _ = LoadSnapshotAsync();
    }

    /// <summary>
    /// The "My IT Engineer" card.
    /// </summary>
    public EngineerViewModel EngineerCard { get; }

    /// <summary>
    /// Takes the first space-separated word of the customer's name, so "Ana Ruiz" gives "Ana"; a
    /// null, empty or whitespace-only name gives "there".
    /// </summary>
    public string WelcomeName
        => string.IsNullOrWhiteSpace(Customer?.Name) ? "there" : Customer!.Name.Split(' ')[0];

    [ObservableProperty]
    private BrandConfiguration branding = null!;

    /// <summary>
    /// Raises a change notification for WelcomeName whenever Customer changes, because WelcomeName
    /// is computed from it and has no backing field.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(WelcomeName))]
    private CustomerProfile? customer;

    [ObservableProperty]
    private DeviceIdentity? device;

    [ObservableProperty]
    private DeviceSnapshot? snapshot;

    [ObservableProperty]
    private DiagnosticRunResult? lastRun;

    [ObservableProperty]
    private bool isLoadingSnapshot;

    private void RefreshContext()
    {
        Customer = _customerContext.Customer;
        Device = _customerContext.Device;
    }

    private async Task LoadSnapshotAsync()
    {
        IsLoadingSnapshot = true;
        try
        {
            // If this call throws, Snapshot keeps its previous value, which is null on the first
            // load.
            Snapshot = await _snapshotProvider.GetSnapshotAsync();
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Failed to load device snapshot for Dashboard.");
        }
        finally
        {
            // Runs on success and on failure, so the loading indicator never stays on.
            IsLoadingSnapshot = false;
        }
    }

    [RelayCommand]
    private void GoToCheckMyPc() => WeakReferenceMessenger.Default.Send(new NavigateRequestMessage("CheckMyPc"));

    [RelayCommand]
    private void GoToDeepDiagnosis() => WeakReferenceMessenger.Default.Send(new NavigateRequestMessage("DeepDiagnosis"));

    [RelayCommand]
    private void GoToEngineer() => WeakReferenceMessenger.Default.Send(new NavigateRequestMessage("Engineer"));

    [RelayCommand]
    private void GoToServiceRequest() => WeakReferenceMessenger.Default.Send(new NavigateRequestMessage("ServiceRequest"));

    /// <summary>
    /// Targeted navigation to the screen named by <paramref name="targetKey"/>.
    /// </summary>
    [RelayCommand]
    private void GoToQuickCheck(string? targetKey) =>
        WeakReferenceMessenger.Default.Send(new NavigateRequestMessage(targetKey));
}
