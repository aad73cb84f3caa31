namespace CalleRio.Core.Models;

/// <summary>One recorded optimization attempt, including before/after values and rollback availability where reported.</summary>
public sealed class OptimizationHistoryEntry
{
    /// <summary>
    /// One attempt as recorded. Before and after states are null when not captured.
    /// </summary>
    public required DateTimeOffset Timestamp { get; init; }
    public required string ActionId { get; init; }
    public required string Title { get; init; }
    public string? BeforeState { get; init; }
    public string? AfterState { get; init; }
    public required OptimizationResultStatus Status { get; init; }
    public bool RollbackAvailable { get; init; }
}
