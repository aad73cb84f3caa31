namespace CalleRio.Core.Models;

/// <summary>
/// One network adapter. <see cref="IsConnected"/>/<see cref="SpeedBps"/>
/// are null when not reported for this adapter rather than defaulted to a
/// guess.
/// </summary>
public sealed class NetworkAdapterInfo
{
    /// <summary>
    /// Enabled and connected are separate: an enabled adapter may still have no connection
    /// reported.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Whether the adapter is enabled. The adapter type is described by
    /// <see cref="Kind"/>.
    /// </summary>
    public required bool IsEnabled { get; init; }

    public required NetworkAdapterKind Kind { get; init; }

    /// <summary>
    /// Null means no connection state was reported — not treated as
    /// "disconnected".
    /// </summary>
    public bool? IsConnected { get; init; }

    /// <summary>Link speed in bits/s. Null when unknown/not reported.</summary>
    public long? SpeedBps { get; init; }
}
