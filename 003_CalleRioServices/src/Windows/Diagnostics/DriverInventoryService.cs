/*
 * Builds the driver inventory by reading every signed-driver row and summarizing the resulting
 * device list. Rows whose device name matches a network adapter name also get that adapter's
 * connection state and speed. If reading the adapters fails, the failure is logged and the lookup
 * stays empty, so the inventory still completes without network context. Cancellation is checked
 * before any work and again before each row.
 */
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Services.Windows.Diagnostics;

public sealed class DriverInventoryService(
    PnpSignedDriverReader driverReader,
    NetworkInventoryReader networkInventoryReader,
    IAppLogger logger) : IDriverInventoryService
{
    public Task<DriverInventoryResult> GetInventoryAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Index network adapters by Name once (O(1) lookup per driver row).
        var adaptersByName = new Dictionary<string, NetworkAdapterInfo>(StringComparer.OrdinalIgnoreCase);
        // The indexer overwrites instead of throwing, so for duplicate adapter names the last one
        // read wins; matching ignores case.
        try
        {
            foreach (var adapter in networkInventoryReader.GetAdapters())
            {
                adaptersByName[adapter.Name] = adapter;
            }
        }
        catch (Exception ex)
        {
            logger.Warning("Driver inventory could not read network adapter context.", ("error", ex.Message));
        }

        // The driver read is outside any try block, so its exceptions reach the caller.
        var rows = driverReader.ReadAll();
        var devices = new List<DriverDeviceInfo>(rows.Count);
        foreach (var r in rows)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // When nothing matches, network stays null and both network fields are passed as null
            // rather than false or zero.
            adaptersByName.TryGetValue(r.DeviceName, out var network);
            devices.Add(DriverInventoryRules.BuildDeviceInfo(
                r.DeviceName,
                r.Manufacturer,
                r.DriverProviderName,
                r.DriverVersion,
                r.DriverDate,
                r.DeviceClass,
                r.HardwareId,
                r.IsSigned,
                r.ConfigManagerErrorCode,
                network?.IsConnected,
                network?.SpeedBps));
        }

        // The summary is stamped at completion time, after every row has been built.
        return Task.FromResult(DriverInventoryRules.Summarize(devices, DateTimeOffset.Now));
    }
}
