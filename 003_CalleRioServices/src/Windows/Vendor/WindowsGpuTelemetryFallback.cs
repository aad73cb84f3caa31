using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Services.Windows.Diagnostics;

namespace CalleRio.Services.Windows.Vendor;

/// <summary>
/// Cross-vendor GPU telemetry: utilization from the Windows GPU Engine performance
/// counters, VRAM used from the Windows GPU Adapter Memory performance counters, and
/// VRAM total from the GPU inventory. Temperature, clocks, power usage, power limit and
/// performance state have no cross-vendor Windows API, so they stay unavailable.
/// </summary>
public sealed class WindowsGpuTelemetryFallback
{
    /// <summary>
    /// The utilization read waits for this sample window, so each ReadAsync call takes at least
    /// about two seconds.
    /// </summary>
    private static readonly TimeSpan UtilizationSampleDuration = TimeSpan.FromSeconds(2);

    private const string UtilizationSource = "Windows GPU Engine performance counters";
    private const string VramSource = "Windows GPU Adapter Memory performance counters";
    private const string VramCapacitySource = "GPU inventory (registry-corrected)";
    private const string UnavailableReason =
        "No cross-vendor Windows API exists for this signal.";

    private readonly GpuUtilizationReader _utilizationReader;
    private readonly GpuVramUsageReader _vramReader;
    private readonly IAppLogger _logger;

    public WindowsGpuTelemetryFallback(
        GpuUtilizationReader utilizationReader,
        GpuVramUsageReader vramReader,
        IAppLogger logger)
    {
        _utilizationReader = utilizationReader;
        _vramReader = vramReader;
        _logger = logger;
    }

    /// <summary>
    /// Cross-vendor telemetry read. Wraps each independent signal in its own defensive
    /// try/catch so a failure in one leaves that one value unavailable without
    /// disturbing the others.
    /// </summary>
    public async Task<GpuTelemetrySnapshot> ReadAsync(
        GpuAdapterInfo adapter, CancellationToken cancellationToken = default)
    {
        TelemetryValue utilization = TelemetryValue.NotAvailable(UtilizationSource);
        try
        {
            var sampled = await _utilizationReader
                .TrySampleOverallUtilizationAsync(UtilizationSampleDuration, cancellationToken)
                .ConfigureAwait(false);
            if (sampled is not null)
            {
                utilization = TelemetryValue.Detected(sampled.Average, ConfidenceLevel.Medium, UtilizationSource);
            }
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            _logger.Warning("Windows GPU utilization telemetry read failed.", ("error", ex.Message));
        }

        TelemetryValue vramUsed = TelemetryValue.NotAvailable(VramSource);
        try
        {
            var usedBytes = _vramReader.TryReadDedicatedUsageBytes();
            if (usedBytes.HasValue)
            {
                vramUsed = TelemetryValue.Detected(usedBytes.Value, ConfidenceLevel.Medium, VramSource);
            }
        }
        catch (Exception ex)
        {
            _logger.Warning("Windows GPU VRAM telemetry read failed.", ("error", ex.Message));
        }

        // Total dedicated VRAM reuses the value from the GPU inventory scan instead of
        // being read again here.
        TelemetryValue vramTotal = adapter.VramBytes is > 0
            ? TelemetryValue.Detected(adapter.VramBytes.Value, ConfidenceLevel.Medium, VramCapacitySource)
            : TelemetryValue.NotAvailable(VramCapacitySource);

        return new GpuTelemetrySnapshot
        {
            Timestamp = DateTimeOffset.Now,
            GpuUtilizationPercent = utilization,
            VramUsedBytes = vramUsed,
            VramTotalBytes = vramTotal,
            TemperatureCelsius = TelemetryValue.NotAvailable(UnavailableReason),
            CoreClockMHz = TelemetryValue.NotAvailable(UnavailableReason),
            MemoryClockMHz = TelemetryValue.NotAvailable(UnavailableReason),
            PowerUsageWatts = TelemetryValue.NotAvailable(UnavailableReason),
            PowerLimitWatts = TelemetryValue.NotAvailable(UnavailableReason),
            PerformanceState = TelemetryValue.NotAvailable(UnavailableReason),
        };
    }
}
