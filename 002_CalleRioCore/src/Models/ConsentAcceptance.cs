namespace CalleRio.Core.Models;

/// <summary>Records whether the user accepted a given consent and policy version, and when.</summary>
public sealed record ConsentAcceptance
{
    /// <summary>
    /// Accepted alone is not enough to rely on; the versions say which consent and policy text was
    /// agreed.
    /// </summary>
    public bool Accepted { get; init; }
    public string? ConsentVersion { get; init; }
    public string? PolicyVersion { get; init; }
    public DateTimeOffset? AcceptedAt { get; init; }
}
