using CalleRio.Core.Models;

namespace CalleRio.Core.Abstractions;

/// <summary>
/// Turns a capability profile into recommendations.
/// </summary>
public interface ITuningRecommendationService
{
    TuningIntelligenceResult Evaluate(PlatformCapabilityProfile profile);
}
