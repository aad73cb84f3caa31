using CalleRio.Core.Models;

namespace CalleRio.Core.Abstractions;

/// <summary>
/// Whether the device can currently reach the network.
/// </summary>
public interface IConnectivityService
{
    ConnectivityState State { get; }

    event EventHandler<ConnectivityState>? StateChanged;

    Task<ConnectivityState> CheckNowAsync(CancellationToken cancellationToken = default);
}
