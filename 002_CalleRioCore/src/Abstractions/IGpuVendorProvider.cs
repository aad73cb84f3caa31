using CalleRio.Core.Models;

namespace CalleRio.Core.Abstractions;

/// <summary>
/// Telemetry and control capabilities of one GPU vendor.
/// </summary>
public interface IGpuVendorProvider
{
    GpuVendor Vendor { get; }

    Task<GpuTelemetrySnapshot> GetTelemetryAsync(GpuAdapterInfo adapter, CancellationToken cancellationToken = default);

    IReadOnlyList<VendorControlCapability> GetControlCapabilities(GpuAdapterInfo adapter, SystemFormFactor formFactor);
}
