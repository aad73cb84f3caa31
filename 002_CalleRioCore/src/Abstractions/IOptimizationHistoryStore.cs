using CalleRio.Core.Models;

namespace CalleRio.Core.Abstractions;

/// <summary>
/// The local history of optimization actions.
/// </summary>
public interface IOptimizationHistoryStore
{
    IReadOnlyList<OptimizationHistoryEntry> GetHistory();

    void Append(OptimizationHistoryEntry entry);
}
