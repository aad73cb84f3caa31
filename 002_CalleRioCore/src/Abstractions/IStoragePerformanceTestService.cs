using CalleRio.Core.Models;

namespace CalleRio.Core.Abstractions;

/// <summary>
/// The user-started sequential read test of one drive, read past the operating system's file cache.
/// </summary>
public interface IStoragePerformanceTestService
{
    Task<StoragePerformanceResult> RunSequentialReadTestAsync(
        string driveLetter,
        TimeSpan? duration = null,
        CancellationToken cancellationToken = default);
}
