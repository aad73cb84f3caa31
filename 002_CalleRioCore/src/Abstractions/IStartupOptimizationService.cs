using CalleRio.Core.Models;

namespace CalleRio.Core.Abstractions;

/// <summary>
/// Lists the programs that start with Windows and disables or restores them.
/// </summary>
public interface IStartupOptimizationService
{
    Task<IReadOnlyList<StartupItemInfo>> GetStartupItemsAsync(CancellationToken cancellationToken = default);

    Task<OptimizationResult> DisableAsync(string itemId, CancellationToken cancellationToken = default);

    Task<OptimizationResult> RestoreAsync(string itemId, CancellationToken cancellationToken = default);
}
