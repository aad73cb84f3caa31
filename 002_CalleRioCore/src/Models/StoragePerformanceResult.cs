namespace CalleRio.Core.Models;

/// <summary>
/// Outcome of the user-started sequential read test on one drive.
/// </summary>
public sealed class StoragePerformanceResult
{
    public required string DriveLetter { get; init; }
    /// <summary>
    /// Measured read throughput in megabytes (1,000,000 bytes) per second.
    /// </summary>
    public required double SequentialReadMegabytesPerSecond { get; init; }
}
