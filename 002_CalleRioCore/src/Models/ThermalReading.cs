namespace CalleRio.Core.Models;

/// <summary>
/// Native thermal metadata for one component, or the explicit unknown when the
/// platform cannot supply it without inventing a value.
/// </summary>
public sealed class ThermalReading
{
    public required ThermalSource Source { get; init; }
    /// <summary>
    /// Celsius stays null when the platform cannot supply it; Detection says why.
    /// </summary>
    public double? Celsius { get; init; }
    public required DetectionMethod Detection { get; init; }
}
