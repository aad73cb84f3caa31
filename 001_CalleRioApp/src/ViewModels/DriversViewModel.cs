/*
 * Drives a driver dashboard. CheckDriverStatusAsync loads a live inventory, and Categories groups
 * its devices into fixed dashboard sections. CheckOfficialSources then runs the manufacturer
 * verification over that inventory. It can only run after a successful load, because its guard
 * requires Inventory. After each inventory change, SyncInventory builds JSON summaries and hands
 * them to the sync service without waiting for the result. OpenOfficialSourcePage launches a
 * source's support URL outside the app.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Core.Rules;
using CalleRio.Services.Remote;

namespace CalleRio.App.ViewModels;

public sealed record DriverCategoryGroup(string Name, IReadOnlyList<DriverDeviceInfo> Devices);

public partial class DriversViewModel : ObservableObject
{
    // Dashboard display order. Categories with no devices are
    // skipped entirely.
    public static readonly IReadOnlyList<string> CategoryOrder =
    [
        "Graphics",
        "Chipset",
        "Network",
        "Audio",
        "Storage",
        "Other Devices",
    ];

    private readonly IDriverInventoryService _driverInventoryService;
    private readonly IDeviceSyncService _syncService;
    private readonly IAppLogger _logger;

    [ObservableProperty]
    private DriverInventoryResult? inventory;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(CheckDriverStatusCommand))]
    [NotifyCanExecuteChangedFor(nameof(CheckOfficialSourcesCommand))]
    private bool isCheckingStatus;

    [ObservableProperty]
    private bool isCheckingSources;

    [ObservableProperty]
    private bool sourcesChecked;

    public DriversViewModel(
        IDriverInventoryService driverInventoryService,
        IDeviceSyncService syncService,
        IAppLogger logger)
    {
        _driverInventoryService = driverInventoryService;
        _syncService = syncService;
        _logger = logger;
    }

    /// <summary>
    /// This is computed on every read and has no backing field, so each change to Inventory is
    /// followed by a manual OnPropertyChanged. For example, two Graphics devices and one Audio
    /// device give two groups, Graphics first and then Audio. Devices whose dashboard group name is
    /// not in CategoryOrder do not appear.
    /// </summary>
    public IReadOnlyList<DriverCategoryGroup> Categories =>
        Inventory is null
            ? Array.Empty<DriverCategoryGroup>()
            : CategoryOrder
                .Select(name => new DriverCategoryGroup(
                    name,
                    Inventory.Devices
                        .Where(d => DriverInventoryRules.GroupForDashboard(d.DeviceClass) == name)
                        .ToList()))
                .Where(g => g.Devices.Count > 0)
                .ToList();

    // Live inventory of this machine.
    [RelayCommand(CanExecute = nameof(CanCheckStatus))]
    private async Task CheckDriverStatusAsync()
    {
        IsCheckingStatus = true;
        // A freshly loaded inventory has not been verified yet, so any earlier sources result no
        // longer applies.
        SourcesChecked = false;
        try
        {
            Inventory = await _driverInventoryService.GetInventoryAsync().ConfigureAwait(true);
            OnPropertyChanged(nameof(Categories));
            SyncInventory();
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Driver status check failed unexpectedly.");
        }
        finally
        {
            IsCheckingStatus = false;
            // CanCheckSources depends on Inventory, which raises no can-execute change of its own,
            // so the sources button is only re-evaluated here after a load.
            CheckOfficialSourcesCommand.NotifyCanExecuteChanged();
        }
    }

    private bool CanCheckStatus() => !IsCheckingStatus;

    // Runs the manufacturer check over everything already identified.
    [RelayCommand(CanExecute = nameof(CanCheckSources))]
    private void CheckOfficialSources()
    {
        // This repeats the CanCheckSources condition, because the command can still be executed
        // directly while Inventory is null.
        if (Inventory is null)
        {
            return;
        }

        IsCheckingSources = true;
        try
        {
            // Inventory is replaced with what ApplyVerification returns, so later grouping and
            // sync see the verified sources.
            Inventory = OfficialSourceRules.ApplyVerification(Inventory);
            OnPropertyChanged(nameof(Categories));
            SourcesChecked = true;
            SyncInventory();
        }
        finally
        {
            IsCheckingSources = false;
        }
    }

    private void SyncInventory()
    {
        if (Inventory is null)
        {
            return;
        }

        // Names/classes only; attention details kept to a short list.
        var summary = JsonSerializer.Serialize(Inventory.Devices.Select(d =>
            new
            {
                name = d.DeviceName,
                deviceClass = d.DeviceClass.ToString(),
                version = d.DriverVersion,
                health = d.Health.ToString(),
            }));
        // At most 20 reasons are sent in total across all devices that need attention, taken in
        // device order.
        var attentionReasons = Inventory.Devices
            .Where(d => d.Health == DriverHealthStatus.NeedsAttention)
            .SelectMany(d => d.HealthReasons)
            .Take(20);
        var attentionJson = JsonSerializer.Serialize(new
        {
            healthy = Inventory.HealthyCount,
            attention = Inventory.AttentionCount,
            unknown = Inventory.UnknownCount,
            reasons = attentionReasons,
        });

        // Sync the first known source's manufacturer.
        var source = Inventory.Devices.Select(d => d.OfficialSource).FirstOrDefault(s => s is not null);
        // The returned task is discarded, so the callers' try blocks do not catch failures from
        // this sync. When no device has an official source, the manufacturer and URL are passed as
        // null.
        _ = _syncService.SyncDriverHistoryAsync(
            summary,
            attentionJson,
            source?.Manufacturer,
            source?.SupportUrl.ToString());
    }

    private bool CanCheckSources() =>
        Inventory is not null && !IsCheckingStatus && !IsCheckingSources;

    // Opening a support page is a deliberate navigation out of the app.
    [RelayCommand]
    private void OpenOfficialSourcePage(OfficialSource? source)
    {
        if (source is null)
        {
            return;
        }

        try
        {
            // UseShellExecute lets the URL open in the system's default handler instead of being
            // started as an executable. A failure is logged as a warning with the exception
            // message only.
            Process.Start(new ProcessStartInfo(source.SupportUrl.ToString())
            {
                UseShellExecute = true,
            });
        }
        catch (Exception ex)
        {
            _logger.Warning("Could not open manufacturer support page.", ("error", ex.Message));
        }
    }
}
