namespace CalleRio.Core.Models;

/// <summary>
/// Progress of one user-requested Performance Doctor monitoring session.
/// </summary>
public sealed class PerformanceSessionProgress
{
    /// <summary>
    /// One progress report for a Performance Doctor session.
    /// </summary>
    public required PerformanceSessionStage Stage { get; init; }
    public required string Description { get; init; }
}

/// <summary>
/// A monitoring session; Result stays null until an interpretation exists.
/// </summary>
public sealed class PerformanceSession
{
    public required string RunId { get; init; }
    public required DateTimeOffset StartedAt { get; init; }

    /// <summary>Null for a session that did not run to completion.</summary>
    public DateTimeOffset? CompletedAt { get; init; }

    /// <summary>The requested monitoring duration.</summary>
    public required TimeSpan DurationRequested { get; init; }

    /// <summary>
    /// Tells apart sessions that completed from those that stopped early.
    /// </summary>
    public required PerformanceSessionState State { get; init; }
    public PerformanceInterpretation? Result { get; init; }
    /// <summary>
    /// Null unless the session ended in an error.
    /// </summary>
    public string? ErrorMessage { get; init; }
}
