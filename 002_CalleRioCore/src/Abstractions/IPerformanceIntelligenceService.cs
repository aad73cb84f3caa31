using CalleRio.Core.Models;

namespace CalleRio.Core.Abstractions;

/// <summary>
/// Samples the device during normal use for an Advanced Performance session.
/// </summary>
public interface IPerformanceIntelligenceService
{
    Task<PerformanceSession> RunAsync(
        TimeSpan duration,
        IProgress<PerformanceSessionProgress>? progress = null,
        CancellationToken cancellationToken = default);
}
