namespace CalleRio.Core.Models;

/// <summary>
/// Describes the current phase of a bounded workload observation run, so the UI can
/// show a precise status rather than a vague loading spinner.
/// </summary>
public sealed class WorkloadObservationProgress
{
    public required WorkloadObservationStage Stage { get; init; }
    /// <summary>
    /// Description is the text shown to the user for the current Stage.
    /// </summary>
    public required string Description { get; init; }
}
