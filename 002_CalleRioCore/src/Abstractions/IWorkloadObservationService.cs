using CalleRio.Core.Models;

namespace CalleRio.Core.Abstractions;

/// <summary>
/// Observes the device while the user runs a workload.
/// </summary>
public interface IWorkloadObservationService
{
    Task<WorkloadObservationSession> RunAsync(
        TimeSpan duration,
        IProgress<WorkloadObservationProgress>? progress = null,
        CancellationToken cancellationToken = default);
}
