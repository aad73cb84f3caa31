namespace CalleRio.Core.Models;

/// <summary>
/// Tuning profile with explainable, concrete recommendation text.
/// </summary>
public sealed class TuningIntelligenceResult
{
    public required PlatformCapabilityProfile Profile { get; init; }
    public required string OverallSummary { get; init; }
    public required IReadOnlyList<string> Recommendations { get; init; }
    /// <summary>
    /// Unknowns lists what could not be determined, kept separate from Recommendations so gaps are
    /// not presented as advice.
    /// </summary>
    public required IReadOnlyList<string> Unknowns { get; init; }
    public required DateTimeOffset EvaluatedAt { get; init; }
}
