namespace CalleRio.Core.Models;

/// <summary>
/// Result of evaluating <see cref="PlatformCapabilityProfile"/> with the explicit guardrails
/// in <see cref="Rules.TuningRecommendationRules"/>.
/// </summary>
public sealed partial class TuningIntelligenceResult
{
    public required PlatformCapabilityProfile Profile { get; init; }
    public required string OverallSummary { get; init; }
    /// <summary>
    /// Messages are already de-duplicated by exact text, in the order the rules added them.
    /// </summary>
    public required IReadOnlyList<string> Recommendations { get; init; }
    /// <summary>
    /// Copied from the profile rather than taken from the clock, so it matches the time the profile
    /// was built.
    /// </summary>
    public required DateTimeOffset EvaluatedAt { get; init; }
}
