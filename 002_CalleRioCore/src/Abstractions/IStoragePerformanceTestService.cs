using CalleRio.Core.Models;

namespace CalleRio.Core.Abstractions;

/// <summary>
/// The user-started, read-only sequential read test of one drive.
/// </summary>
public interface IStoragePerformanceTestService
{
    Task<StoragePerformanceResult> RunSequentialReadTestAsync(
        string driveLetter,
        TimeSpan? duration = null,
        CancellationToken cancellationToken = default);
}
