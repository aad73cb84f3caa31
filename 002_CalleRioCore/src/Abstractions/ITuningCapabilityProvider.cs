using CalleRio.Core.Models;

namespace CalleRio.Core.Abstractions;

/// <summary>
/// What this platform allows to be tuned, from what can be read of it.
/// </summary>
public interface ITuningCapabilityProvider
{
    Task<PlatformCapabilityProfile> GetProfileAsync(CancellationToken cancellationToken = default);
}
