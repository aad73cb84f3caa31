/*
 * Reports whether a network interface is available. It checks only when CheckNowAsync is called
 * and raises StateChanged when the result differs from the last one.
 */
using System.Net.NetworkInformation;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;

namespace CalleRio.Services.Local;

/// <summary>Real connectivity check based on <see cref="NetworkInterface.GetIsNetworkAvailable"/>.</summary>
public sealed class LocalConnectivityService : IConnectivityService
{
    /// <summary>
    /// Starts as Offline, so the first check that finds a network raises StateChanged.
    /// </summary>
    public ConnectivityState State { get; private set; } = ConnectivityState.Offline;

    public event EventHandler<ConnectivityState>? StateChanged;

    public Task<ConnectivityState> CheckNowAsync(CancellationToken cancellationToken = default)
    {
        var state = NetworkInterface.GetIsNetworkAvailable() ? ConnectivityState.Online : ConnectivityState.Offline;
        if (state != State)
        {
            State = state;
            StateChanged?.Invoke(this, State);
        }

        return Task.FromResult(State);
    }
}
