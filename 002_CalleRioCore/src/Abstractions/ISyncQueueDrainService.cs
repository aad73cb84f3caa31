using CalleRio.Core.Models;

namespace CalleRio.Core.Abstractions;

/// <summary>
/// Sends the queued records that are due.
/// </summary>
public interface ISyncQueueDrainService
{
    Task DrainAsync(CancellationToken cancellationToken = default);
}
