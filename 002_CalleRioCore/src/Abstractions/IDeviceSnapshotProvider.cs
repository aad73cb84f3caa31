using CalleRio.Core.Models;

namespace CalleRio.Core.Abstractions;

/// <summary>
/// The hardware and Windows inventory of this device.
/// </summary>
public interface IDeviceSnapshotProvider
{
    Task<DeviceSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default);
}
