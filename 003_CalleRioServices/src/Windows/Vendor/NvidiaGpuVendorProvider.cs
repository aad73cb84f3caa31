/*
 * Supplies telemetry for NVIDIA adapters by reading the Windows fallback snapshot first and then
 * overlaying NVML readings metric by metric. Windows data is the base, so a null NVML result or an
 * NVML exception falls back to Windows values rather than failing the call. Control capabilities
 * come from the shared vendor rules, keyed by the adapter's classification and the form factor.
 */
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Services.Windows.Vendor;

public sealed class NvidiaGpuVendorProvider : IGpuVendorProvider
{
    private readonly WindowsGpuTelemetryFallback _fallback;
    private readonly NvmlReader _nvml;
    private readonly IAppLogger _logger;

    /// <summary>
    /// Source label attached to each metric taken from NVML, marking which values it supplied.
    /// </summary>
    private const string NvmlSource = "NVIDIA Management Library (NVML)";

    public NvidiaGpuVendorProvider(
        WindowsGpuTelemetryFallback fallback,
        NvmlReader nvml,
        IAppLogger logger)
    {
        _fallback = fallback;
        _nvml = nvml;
        _logger = logger;
    }

    public GpuVendor Vendor => GpuVendor.Nvidia;

    public async Task<GpuTelemetrySnapshot> GetTelemetryAsync(
        GpuAdapterInfo adapter,
        CancellationToken cancellationToken = default)
    {
        // The Windows read runs first and outside the try block, so its failures or cancellation
        // reach the caller. It also supplies the timestamp and every metric that NVML leaves null.
        var windows = await _fallback.ReadAsync(adapter, cancellationToken)
            .ConfigureAwait(false);

        NvmlTelemetrySnapshot? nvml = null;
        try
        {
            // Only this NVML step is guarded, and the cancellation token is not passed to it.
            nvml = _nvml.TryReadTelemetry();
        }
        catch (Exception ex)
        {
            // Only the exception message is logged. Because nvml stays null, the Windows snapshot
            // is returned unchanged.
            _logger.Warning(
                "NVML telemetry enrichment failed; falling back to Windows telemetry.",
                ("error", ex.Message));
        }

        // Reached with null either from TryReadTelemetry itself or after a caught exception.
        if (nvml is null)
            return windows;

        // Each metric takes the NVML value when present, marked Measured with the NVML source.
        // Otherwise it keeps the Windows value with that value's own confidence and source. For
        // example, NVML reporting 72.0 °C but no power draw yields a Measured 72.0 temperature
        // alongside the Windows PowerUsageWatts.
        return new GpuTelemetrySnapshot
        {
            Timestamp = windows.Timestamp,
            GpuUtilizationPercent = nvml.GpuUtilizationPercent.HasValue
                ? TelemetryValue.Detected(
                    nvml.GpuUtilizationPercent.Value,
                    ConfidenceLevel.Measured,
                    NvmlSource)
                : windows.GpuUtilizationPercent,
            VramUsedBytes = nvml.VramUsedBytes.HasValue
                ? TelemetryValue.Detected(
                    nvml.VramUsedBytes.Value,
                    ConfidenceLevel.Measured,
                    NvmlSource)
                : windows.VramUsedBytes,
            VramTotalBytes = nvml.VramTotalBytes.HasValue
                ? TelemetryValue.Detected(
                    nvml.VramTotalBytes.Value,
                    ConfidenceLevel.Measured,
                    NvmlSource)
                : windows.VramTotalBytes,
            TemperatureCelsius = nvml.TemperatureCelsius.HasValue
                ? TelemetryValue.Detected(
                    nvml.TemperatureCelsius.Value,
                    ConfidenceLevel.Measured,
                    NvmlSource)
                : windows.TemperatureCelsius,
            CoreClockMHz = nvml.CoreClockMHz.HasValue
                ? TelemetryValue.Detected(
                    nvml.CoreClockMHz.Value,
                    ConfidenceLevel.Measured,
                    NvmlSource)
                : windows.CoreClockMHz,
            MemoryClockMHz = nvml.MemoryClockMHz.HasValue
                ? TelemetryValue.Detected(
                    nvml.MemoryClockMHz.Value,
                    ConfidenceLevel.Measured,
                    NvmlSource)
                : windows.MemoryClockMHz,
            PowerUsageWatts = nvml.PowerUsageWatts.HasValue
                ? TelemetryValue.Detected(
                    nvml.PowerUsageWatts.Value,
                    ConfidenceLevel.Measured,
                    NvmlSource)
                : windows.PowerUsageWatts,
            PowerLimitWatts = nvml.PowerLimitWatts.HasValue
                ? TelemetryValue.Detected(
                    nvml.PowerLimitWatts.Value,
                    ConfidenceLevel.Measured,
                    NvmlSource)
                : windows.PowerLimitWatts,
            PerformanceState = nvml.PerformanceState.HasValue
                ? TelemetryValue.Detected(
                    nvml.PerformanceState.Value,
                    ConfidenceLevel.Measured,
                    NvmlSource)
                : windows.PerformanceState
        };
    }

    public IReadOnlyList<VendorControlCapability> GetControlCapabilities(
        GpuAdapterInfo adapter,
        SystemFormFactor formFactor)
    {
        // Form factors other than Laptop or Desktop pass false for both flags.
        return GpuVendorControlRules.BuildControlCapabilities(
            GpuVendor.Nvidia,
            adapter.Classification,
            isLaptop: formFactor == SystemFormFactor.Laptop,
            isDesktop: formFactor == SystemFormFactor.Desktop);
    }
}
