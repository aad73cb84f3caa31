using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Services.Windows.Diagnostics;

/// <summary>
/// Thin evaluation service over the pure <see cref="TuningRecommendationRules"/>.
/// Pure CPU work means it runs synchronously — no async ceremony needed.
/// </summary>
public sealed class TuningRecommendationService : ITuningRecommendationService
{
    /// <summary>
    /// Stateless; every call delegates straight to the rules with the given profile.
    /// </summary>
    public TuningIntelligenceResult Evaluate(PlatformCapabilityProfile profile)
        => TuningRecommendationRules.Evaluate(profile);
}
