using CalleRio.Core.Models;

namespace CalleRio.Core.Abstractions;

/// <summary>
/// Lists the device drivers with their health.
/// </summary>
public interface IDriverInventoryService
{
    Task<DriverInventoryResult> GetInventoryAsync(CancellationToken cancellationToken = default);
}
