using CalleRio.Core.Models;

namespace CalleRio.Core.Abstractions;

/// <summary>
/// Finds the optimization actions that apply to this device now.
/// </summary>
public interface IOptimizationDiscoveryService
{
    Task<IReadOnlyList<OptimizationAction>> DiscoverAsync(CancellationToken cancellationToken = default);
}
