using System;
using System.Threading;
using System.Threading.Tasks;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Services.Windows.Storage;

namespace CalleRio.Services.Windows;

/// <summary>
/// Windows device snapshot provider. Populates processor, memory, graphics, storage, motherboard,
/// monitor, OS and network components. Any read that cannot be completed degrades to an
/// "unable to determine" component (or, for the network, is omitted) so the UI still renders.
/// </summary>
public sealed class WindowsDeviceSnapshotProvider : IDeviceSnapshotProvider
{
    private readonly CpuInventoryReader cpu;
    private readonly RamInventoryReader ram;
    private readonly GpuInventoryReader gpu;
    private readonly IStorageInventoryProvider storage;
    private readonly MotherboardInventoryReader motherboard;
    private readonly MonitorInventoryReader monitor;
    private readonly WindowsInventoryReader windowsInfo;
    private readonly NetworkInventoryReader network;
    private readonly IAppLogger logger;

    public WindowsDeviceSnapshotProvider(
        CpuInventoryReader cpu,
        RamInventoryReader ram,
        GpuInventoryReader gpu,
        IStorageInventoryProvider storage,
        MotherboardInventoryReader motherboard,
        MonitorInventoryReader monitor,
        WindowsInventoryReader windowsInfo,
        NetworkInventoryReader network,
        IAppLogger logger)
    {
        this.cpu = cpu;
        this.ram = ram;
        this.gpu = gpu;
        this.storage = storage;
        this.motherboard = motherboard;
        this.monitor = monitor;
        this.windowsInfo = windowsInfo;
        this.network = network;
        this.logger = logger;
    }

    public async Task<DeviceSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default)
    {
        // Each synchronous read is isolated, so one failing component cannot stop the others or
        // the snapshot from being built.
        var processor = ReadSafely("Processor", cpu.Read);
        var memory = ReadSafely("Memory", ram.Read);
        var graphics = ReadSafely("Graphics", gpu.Read);
        var motherboardInfo = ReadSafely("Motherboard", motherboard.Read);
        var monitorInfo = ReadSafely("Monitor", monitor.Read);
        var os = ReadSafely("Windows", windowsInfo.Read);
        // Network uses the optional path: on failure it becomes null and the row is hidden instead
        // of showing as unavailable.
        var networkInfo = ReadSafelyOptional("Network", network.Read);
        // Storage is read last and is the only awaited step; its cancellation token is not passed
        // to the other readers.
        var storageInfo = await ReadStorageSummaryAsync(cancellationToken).ConfigureAwait(false);

        return new DeviceSnapshot
        {
            Processor = processor,
            Memory = memory,
            Graphics = graphics,
            Storage = storageInfo,
            Motherboard = motherboardInfo,
            Monitor = monitorInfo,
            OperatingSystem = os,
            Network = networkInfo,
            IsMockData = false,
            CapturedAt = DateTimeOffset.Now,
        };
    }

    private async Task<ComponentInfo> ReadStorageSummaryAsync(CancellationToken cancellationToken)
    {
        // An OperationCanceledException is also caught here, so cancellation shows storage as
        // unavailable rather than aborting the snapshot.
        try
        {
            var disks = await storage.GetDisksAsync(cancellationToken).ConfigureAwait(false);
            return StorageSummary.Build(disks);
        }
        catch (Exception ex)
        {
            logger.Warning("Failed to read storage inventory; showing as unavailable.", ("error", ex.Message));
            return new ComponentInfo { Label = "Storage", Value = "Unable to determine" };
        }
    }

    /// <summary>
    /// Only the exception message is logged; the returned fallback reuses the label, so it matches
    /// the label a successful read would use.
    /// </summary>
    private ComponentInfo ReadSafely(string label, Func<ComponentInfo> read)
    {
        try
        {
            return read();
        }
        catch (Exception ex)
        {
            logger.Warning($"Failed to read {label} inventory; showing as unavailable.", ("error", ex.Message));
            return new ComponentInfo { Label = label, Value = "Unable to determine" };
        }
    }

    /// <summary>
    /// Reads a component whose failure should be hidden rather than shown as "unable to
    /// determine" — on failure a null <see cref="ComponentInfo"/> is returned so the row is
    /// omitted. Read failures are still logged, just not surfaced.
    /// </summary>
    private ComponentInfo? ReadSafelyOptional(string label, Func<ComponentInfo> read)
    {
        try
        {
            return read();
        }
        catch (Exception ex)
        {
            // The message leaves out "showing as unavailable" because this component is dropped
            // from the snapshot instead.
            logger.Warning($"Failed to read {label} inventory.", ("error", ex.Message));
            return null;
        }
    }
}
