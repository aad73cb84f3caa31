namespace CalleRio.Core.Models;

/// <summary>
/// Tuning profile with explainable, concrete recommendation text.
/// Result of evaluating <see cref="PlatformCapabilityProfile"/> with the explicit guardrails
/// in <see cref="Rules.TuningRecommendationRules"/>.
/// </summary>
public sealed class TuningIntelligenceResult
{
    public required PlatformCapabilityProfile Profile { get; init; }
    public required string OverallSummary { get; init; }
    /// <summary>
    /// Messages are already de-duplicated by exact text, in the order the rules added them.
    /// </summary>
    public required IReadOnlyList<string> Recommendations { get; init; }
    /// <summary>
    /// Unknowns lists what could not be determined, kept separate from Recommendations so gaps are
    /// not presented as advice.
    /// </summary>
    public required IReadOnlyList<string> Unknowns { get; init; }
    /// <summary>
    /// Copied from the profile rather than taken from the clock, so it matches the time the profile
    /// was built.
    /// </summary>
    public required DateTimeOffset EvaluatedAt { get; init; }
}
