using CalleRio.Core.Models;

namespace CalleRio.Core.Abstractions;

/// <summary>
/// A full diagnosis with the optional storage read test and runtime checks.
/// </summary>
public interface IDeepDiagnosisService
{
    Task<DeepDiagnosisSession> RunAsync(
        bool includeStoragePerformanceTest,
        string? storagePerformanceTestDriveLetter,
        IProgress<DeepDiagnosisProgress>? progress = null,
        CancellationToken cancellationToken = default);
}
