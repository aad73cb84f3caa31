using CalleRio.Core.Models;

namespace CalleRio.Core.Abstractions;

/// <summary>
/// The user's acceptance of the privacy notice.
/// </summary>
public interface IConsentService
{
    string CurrentPolicyVersion { get; }

    ConsentAcceptance Current { get; }

    bool HasAcceptedCurrentVersion { get; }

    Task RecordAcceptanceAsync(CancellationToken cancellationToken = default);
}
