namespace CalleRio.Core.Models;

/// <summary>
/// A repeated performance or utilization observation with derived information.
/// Distinguished from a single EXE "benchmark score": the unit, source, sampling
/// duration, timestamp, and confidence are all preserved verbatim.
/// </summary>
public sealed class PerformanceObservation
{
    public required string Metric { get; init; }
    /// <summary>
    /// Value is only meaningful together with Unit, SamplingDuration and Confidence, which is why
    /// none of them is optional.
    /// </summary>
    public required double Value { get; init; }
    public required string Unit { get; init; }
    public required TimeSpan SamplingDuration { get; init; }
    public required DateTimeOffset Timestamp { get; init; }
    public required string Source { get; init; }
    public required ConfidenceLevel Confidence { get; init; }
    /// <summary>
    /// Defaults to an empty dictionary so readers never need a null check; extra detail goes here
    /// without widening the fixed fields.
    /// </summary>
    public IReadOnlyDictionary<string, string> Context { get; init; } = new Dictionary<string, string>();
}
