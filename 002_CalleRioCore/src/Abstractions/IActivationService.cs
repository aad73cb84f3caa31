using CalleRio.Core.Models;

namespace CalleRio.Core.Abstractions;

/// <summary>
/// Activation of this device: with an engineer's key against the backend, or an offline registration.
/// </summary>
public interface IActivationService
{
    ActivationState State { get; }

    event EventHandler<ActivationState>? StateChanged;

    Task InitializeAsync(CancellationToken cancellationToken = default);

    Task<ActivationResult> ActivateAsync(string activationKey, CustomerProfile? customer = null, CancellationToken cancellationToken = default);

    Task<ActivationResult> RegisterOfflineAsync(CustomerProfile customer, CancellationToken cancellationToken = default);
}
