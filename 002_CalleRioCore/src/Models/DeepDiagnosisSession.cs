/*
 * Immutable records for a deep diagnosis run. DeepDiagnosisProgress pairs a stage with a
 * description. DeepDiagnosisSession holds the requested categories, the state, and an optional
 * result, storage result and error.
 */
namespace CalleRio.Core.Models;

public sealed class DeepDiagnosisProgress
{
    public required DeepDiagnosisStage Stage { get; init; }
    public required string Description { get; init; }
}

public sealed class DeepDiagnosisSession
{
    public required string RunId { get; init; }
    public required DateTimeOffset StartedAt { get; init; }
    public DateTimeOffset? CompletedAt { get; init; }
    public required IReadOnlyList<DiagnosticCategory> CategoriesRequested { get; init; }
    public required DiagnosisSessionState State { get; init; }
    public DiagnosticRunResult? Result { get; init; }

    /// <summary>True when the storage performance test was included in this session (false by default).</summary>
    public bool StoragePerformanceTestIncluded { get; init; }
    /// <summary>
    /// Nothing here links this value to StoragePerformanceTestIncluded, so the flag and the result
    /// are set independently.
    /// </summary>
    public StoragePerformanceResult? StoragePerformanceResult { get; init; }
    public string? ErrorMessage { get; init; }
}
