namespace CalleRio.Core.Models;

/// <summary>
/// The comparison outcome for two performance history entries.
/// </summary>
public sealed class PerformanceComparisonResult
{
    /// <summary>
    /// Previous and Current are the two history entries whose differences are listed below.
    /// </summary>
    public required PerformanceHistoryEntry Previous { get; init; }
    public required PerformanceHistoryEntry Current { get; init; }

    /// <summary>
    /// The meaningful differences between the two sessions — metric changes beyond a
    /// material threshold plus primary limitation and confidence changes.
    /// </summary>
    public required IReadOnlyList<string> Differences { get; init; }
}
