using CalleRio.Core.Models;

namespace CalleRio.Core.Abstractions;

/// <summary>
/// Samples the device under load and looks for the component that limits it.
/// </summary>
public interface IBottleneckAnalysisService
{
    Task<BottleneckAnalysisSession> RunAsync(
        TimeSpan duration,
        IProgress<BottleneckAnalysisProgress>? progress = null,
        CancellationToken cancellationToken = default);
}
