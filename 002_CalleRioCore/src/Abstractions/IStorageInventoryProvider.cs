using CalleRio.Core.Models;

namespace CalleRio.Core.Abstractions;

/// <summary>
/// The physical disks of this device with their volumes and health.
/// </summary>
public interface IStorageInventoryProvider
{
    Task<IReadOnlyList<PhysicalDiskInfo>> GetDisksAsync(CancellationToken cancellationToken = default);
}
