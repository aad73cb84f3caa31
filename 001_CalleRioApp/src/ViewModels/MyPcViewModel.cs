/*
 * Backs the My PC page with the current device identity and a device snapshot. The identity is
 * copied from the customer context at construction and again on every ContextChanged event, while
 * the snapshot is fetched once, started from the constructor without being awaited, with IsLoading
 * true for the duration.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;

namespace CalleRio.App.ViewModels;

/// <summary>
/// ViewModel for the My PC dashboard page.
/// </summary>
public partial class MyPcViewModel : ObservableObject
{
    private readonly ICustomerContext _customerContext;
    private readonly IDeviceSnapshotProvider _snapshotProvider;
    private readonly IAppLogger _logger;

    [ObservableProperty]
    private DeviceIdentity? device;

    [ObservableProperty]
    private DeviceSnapshot? snapshot;

    [ObservableProperty]
    private bool isLoading;

    public MyPcViewModel(
        ICustomerContext customerContext,
        IDeviceSnapshotProvider snapshotProvider,
        IAppLogger logger)
    {
        _customerContext = customerContext;
        _snapshotProvider = snapshotProvider;
        _logger = logger;

        Device = customerContext.Device;
        customerContext.ContextChanged += (_, _) =>
        {
            Device = _customerContext.Device;
        };

        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        IsLoading = true;
        try
        {
            // If the provider throws, the error is logged and Snapshot stays null.
            Snapshot = await _snapshotProvider.GetSnapshotAsync().ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Failed to load device snapshot for My PC page.");
        }
        finally
        {
            IsLoading = false;
        }
    }
}
