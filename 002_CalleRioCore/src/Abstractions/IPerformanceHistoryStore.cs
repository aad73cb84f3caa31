using CalleRio.Core.Models;

namespace CalleRio.Core.Abstractions;

/// <summary>
/// The local history of Advanced Performance sessions.
/// </summary>
public interface IPerformanceHistoryStore
{
    IReadOnlyList<PerformanceHistoryEntry> GetHistory();

    void Append(PerformanceHistoryEntry entry);
}
