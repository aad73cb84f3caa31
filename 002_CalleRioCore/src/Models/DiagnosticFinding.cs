namespace CalleRio.Core.Models;

/// <summary>
/// One diagnostic observation. <see cref="Description"/> is what was
/// observed, <see cref="Recommendation"/> is what should be done about it,
/// and <see cref="Evidence"/> is what supports it.
/// </summary>
public sealed class DiagnosticFinding
{
    /// <summary>
    /// Recommendation and Action are optional; Evidence, Confidence and Source are required so
    /// every finding can say why it was raised.
    /// </summary>
    public required string FindingId { get; init; }
    public required DiagnosticCategory Category { get; init; }
    public required string Title { get; init; }
    public required string Description { get; init; }
    public string? Recommendation { get; init; }
    public string? Action { get; init; }
    public required string Evidence { get; init; }
    public required ConfidenceLevel Confidence { get; init; }
    public required FindingSeverity Severity { get; init; }
    /// <summary>
    /// Defaults to false, so a finding needs no confirmation unless it sets this.
    /// </summary>
    public bool RequiresConfirmation { get; init; }
    public required DateTimeOffset Timestamp { get; init; }
    public required string Source { get; init; }
}

/// <summary>
/// Outcome of one diagnostic category.
/// </summary>
public sealed class DiagnosticCategoryResult
{
    /// <summary>
    /// Findings defaults to an empty list, so a category with nothing to report never carries null.
    /// </summary>
    public required DiagnosticCategory Category { get; init; }
    public required HealthStatus Status { get; init; }
    public IReadOnlyList<DiagnosticFinding> Findings { get; init; } = [];
}

/// <summary>
/// The overall outcome of a diagnosis run, built from its per-category results.
/// </summary>
public sealed class DiagnosticRunResult
{
    public required HealthStatus OverallStatus { get; init; }
    /// <summary>
    /// Null when no health score was computed, kept distinct from a score of zero.
    /// </summary>
    public int? HealthScore { get; init; }
    public required IReadOnlyList<DiagnosticCategoryResult> Categories { get; init; }
    public required DateTimeOffset CompletedAt { get; init; }

    /// <summary>
    /// True when this result came from mock data rather than real detection.
    /// Mirrors <see cref="DeviceSnapshot.IsMockData"/> for diagnosis results.
    /// </summary>
    public bool IsMockData { get; init; }
}
