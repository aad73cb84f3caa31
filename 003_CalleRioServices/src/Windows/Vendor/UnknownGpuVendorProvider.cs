using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Services.Windows.Vendor;

/// <summary>
/// Fallback provider for GPU vendors with no dedicated implementation. Limited to
/// the cross-vendor signals (<see cref="WindowsGpuTelemetryFallback"/>) plus
/// "Data unavailable" markers for every vendor-specific signal.
/// </summary>
public sealed class UnknownGpuVendorProvider : IGpuVendorProvider
{
    private readonly WindowsGpuTelemetryFallback _fallback;

    public UnknownGpuVendorProvider(WindowsGpuTelemetryFallback fallback)
    {
        _fallback = fallback;
    }

    public GpuVendor Vendor => GpuVendor.Unknown;

    /// <summary>
    /// No vendor API is tried here; every value comes from the Windows fallback, so vendor-specific
    /// signals always report as unavailable.
    /// </summary>
    public Task<GpuTelemetrySnapshot> GetTelemetryAsync(
        GpuAdapterInfo adapter, CancellationToken cancellationToken = default)
    {
        return _fallback.ReadAsync(adapter, cancellationToken);
    }

    public IReadOnlyList<VendorControlCapability> GetControlCapabilities(
        GpuAdapterInfo adapter, SystemFormFactor formFactor)
    {
        // The form factor is passed as two flags. Any factor that is neither Laptop nor Desktop
        // gives false for both.
        return GpuVendorControlRules.BuildControlCapabilities(
            GpuVendor.Unknown,
            adapter.Classification,
            isLaptop: formFactor == SystemFormFactor.Laptop,
            isDesktop: formFactor == SystemFormFactor.Desktop);
    }
}
