namespace CalleRio.Core.Models;

/// <summary>
/// Aggregate statistics for a metric sampled over the fixed observation window.
/// Average and peak reduce per-sample data to a human-readable summary; the sample
/// count records how many observations were available when, for example, a counter
/// returned an undefined intermediate value.
/// </summary>
public sealed class SampledMetric
{
    public required double Average { get; init; }
    public required double Peak { get; init; }
    /// <summary>
    /// SampleCount can be lower than the window implies when some samples were unusable, so Average
    /// and Peak rest on fewer points.
    /// </summary>
    public required int SampleCount { get; init; }
    public required TimeSpan Duration { get; init; }
}
