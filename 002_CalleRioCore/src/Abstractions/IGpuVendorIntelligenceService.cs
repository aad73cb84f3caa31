using CalleRio.Core.Models;

namespace CalleRio.Core.Abstractions;

/// <summary>
/// Vendor-specific intelligence for the primary GPU.
/// </summary>
public interface IGpuVendorIntelligenceService
{
    Task<GpuVendorIntelligenceResult?> GetIntelligenceAsync(CancellationToken cancellationToken = default);
}
