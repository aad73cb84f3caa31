namespace CalleRio.Core.Models;

/// <summary>
/// Tuning profile with explainable, concrete recommendation text.
/// </summary>
public sealed partial class TuningIntelligenceResult
{
    /// <summary>
    /// Unknowns lists what could not be determined, kept separate from Recommendations so gaps are
    /// not presented as advice.
    /// </summary>
    public required IReadOnlyList<string> Unknowns { get; init; }
}
