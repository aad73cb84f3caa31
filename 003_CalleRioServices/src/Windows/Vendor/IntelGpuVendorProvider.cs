/*
 * Answers the IGpuVendorProvider contract for Intel adapters. Vendor is fixed, and telemetry calls
 * forward the adapter and cancellation token directly to the shared fallback. Capability lists are
 * computed fresh on each call from the adapter's classification plus the system form factor, with
 * nothing cached in between.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Services.Windows.Vendor;

/// <summary>
/// Intel GPU vendor provider. Live telemetry routes through the shared
/// <see cref="WindowsGpuTelemetryFallback"/>; control capabilities come from
/// <see cref="GpuVendorControlRules"/>.
/// </summary>
public sealed class IntelGpuVendorProvider : IGpuVendorProvider
{
    private readonly WindowsGpuTelemetryFallback fallback;

    public IntelGpuVendorProvider(WindowsGpuTelemetryFallback fallback)
    {
        this.fallback = fallback;
    }

    public GpuVendor Vendor => GpuVendor.Intel;

    public Task<GpuTelemetrySnapshot> GetTelemetryAsync(GpuAdapterInfo adapter, CancellationToken cancellationToken = default)
        => fallback.ReadAsync(adapter, cancellationToken);

    public IReadOnlyList<VendorControlCapability> GetControlCapabilities(GpuAdapterInfo adapter, SystemFormFactor formFactor)
    {
        // Only the exact Laptop and Desktop values set a flag. Any other form factor reaches the
        // rules with both flags false.
        bool isLaptop = formFactor == SystemFormFactor.Laptop;
        bool isDesktop = formFactor == SystemFormFactor.Desktop;
        return GpuVendorControlRules.BuildControlCapabilities(
            GpuVendor.Intel,
            adapter.Classification,
            isLaptop: isLaptop,
            isDesktop: isDesktop);
    }
}
