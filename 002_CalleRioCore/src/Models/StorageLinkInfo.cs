namespace CalleRio.Core.Models;

/// <summary>
/// The expected and current host interface link for a physical storage device.
/// Carries explicit <see cref="DetectionMethod"/> values for each side and an
/// explicit unavailable reason when the link cannot be determined, so native
/// unknowns are never hidden.
/// </summary>
public sealed class StorageLinkInfo
{
    public required StorageBusType BusType { get; init; }
    /// <summary>
    /// Either link may be null; the matching DetectionMethod and UnavailableReason explain why
    /// instead of a guessed value.
    /// </summary>
    public LinkSpeedRating? ExpectedLink { get; init; }
    public LinkSpeedRating? CurrentLink { get; init; }
    public required DetectionMethod ExpectedLinkDetection { get; init; }
    public required DetectionMethod CurrentLinkDetection { get; init; }
    public string? UnavailableReason { get; init; }
}
