/*
 * Runs one Deep Diagnosis session and returns it as a DeepDiagnosisSession whose state is
 * Completed, Cancelled or Failed; RunAsync never lets an exception escape. Steps run in a fixed
 * order: the hardware provider's full result, then an optional storage read test, then two-second
 * CPU and GPU samples. Each step folds its findings into that result through ReplaceFindings,
 * which builds a new DiagnosticRunResult each time and does not change the one passed in. Failures
 * in the optional steps are logged and skipped, but cancellation at any point ends the whole
 * session as Cancelled.
 */
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Services.Windows.Diagnostics;

/// <summary>
/// Orchestrates a Deep Diagnosis session: runs the existing <see cref="IDiagnosticProvider"/>
/// (hardware facts + rules), optionally layers OPTIONAL storage performance measurement and
/// processor-load sampling on top, and assembles the final
/// <see cref="DeepDiagnosisSession"/>. This service never replaces hardware categories — it
/// only enriches them, via <see cref="ReplaceFindings"/>.
/// </summary>
public sealed class DeepDiagnosisService : IDeepDiagnosisService
{
    /// <summary>
    /// Utilization is sampled over a fixed short window — long enough to be representative,
    /// short enough to keep Deep Diagnosis responsive.
    /// </summary>
    private static readonly TimeSpan UtilizationSamplingWindow = TimeSpan.FromSeconds(2);

    private readonly IDiagnosticProvider m_diagnosticProvider;
    private readonly IStorageInventoryProvider m_storageInventory;
    private readonly IStoragePerformanceTestService m_storagePerformanceTestService;
    private readonly Storage.StorageBackgroundLoadReader m_backgroundLoadReader;
    private readonly CpuUtilizationSampler m_cpuUtilizationSampler;
    private readonly GpuUtilizationReader m_gpuUtilizationReader;
    private readonly IAppLogger m_logger;

    public DeepDiagnosisService(
        IDiagnosticProvider diagnosticProvider,
        IStorageInventoryProvider storageInventory,
        IStoragePerformanceTestService storagePerformanceTestService,
        Storage.StorageBackgroundLoadReader backgroundLoadReader,
        CpuUtilizationSampler cpuUtilizationSampler,
        GpuUtilizationReader gpuUtilizationReader,
        IAppLogger logger)
    {
        m_diagnosticProvider = diagnosticProvider;
        m_storageInventory = storageInventory;
        m_storagePerformanceTestService = storagePerformanceTestService;
        m_backgroundLoadReader = backgroundLoadReader;
        m_cpuUtilizationSampler = cpuUtilizationSampler;
        m_gpuUtilizationReader = gpuUtilizationReader;
        m_logger = logger;
    }

    /// <summary>
    /// The storage test runs only when requested and a non-blank drive letter is given; otherwise
    /// perfResult stays null while StoragePerformanceTestIncluded still echoes the flag.
    /// </summary>
    public async Task<DeepDiagnosisSession> RunAsync(
        bool includeStoragePerformanceTest,
        string? storagePerformanceTestDriveLetter,
        IProgress<DeepDiagnosisProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        // The "N" format gives 32 hex digits with no hyphens.
        var runId = Guid.NewGuid().ToString("N");
        var startedAt = DateTimeOffset.Now;
        // Every category is recorded as requested, including on cancelled or failed sessions. An
        // alias name gives its value again, so each value is kept once.
        var categoriesRequested = Enum.GetValues<DiagnosticCategory>().Distinct().ToArray();
        // Declared outside the try only so the Completed session can carry it.
        StoragePerformanceResult? perfResult = null;

        try
        {
            progress?.Report(Stage(DeepDiagnosisStage.Preparing, "Preparing…"));
            // Lets a token cancelled before the run start end as Cancelled before any hardware
            // work begins.
            cancellationToken.ThrowIfCancellationRequested();

            progress?.Report(Stage(DeepDiagnosisStage.HardwareDiagnostics, "Checking hardware…"));
            var result = await m_diagnosticProvider.RunAsync(cancellationToken).ConfigureAwait(false);

            if (includeStoragePerformanceTest && !string.IsNullOrWhiteSpace(storagePerformanceTestDriveLetter))
            {
                progress?.Report(Stage(DeepDiagnosisStage.StoragePerformanceTest, "Running storage performance test…"));
                perfResult = await m_storagePerformanceTestService.RunSequentialReadTestAsync(storagePerformanceTestDriveLetter, cancellationToken: cancellationToken).ConfigureAwait(false);
                // The enrichment receives the same perfResult returned by this test, so the
                // finding and the session's StoragePerformanceResult describe one measurement.
                result = await EnrichStorageCategoryWithPerformanceAsync(result, perfResult, storagePerformanceTestDriveLetter, cancellationToken).ConfigureAwait(false);
            }

            progress?.Report(Stage(DeepDiagnosisStage.CpuDiagnostics, "Sampling processor utilization…"));
            // Checked between stages so cancellation is seen even if the previous stage ignored
            // the token.
            cancellationToken.ThrowIfCancellationRequested();
            var cpuSample = await TrySampleCpuUtilizationAsync(cancellationToken).ConfigureAwait(false);

            progress?.Report(Stage(DeepDiagnosisStage.GpuDiagnostics, "Sampling graphics utilization…"));
            cancellationToken.ThrowIfCancellationRequested();
            var gpuSample = await TrySampleGpuUtilizationAsync(cancellationToken).ConfigureAwait(false);

            // CPU and GPU samples are merged together, after both are taken, because the
            // workload-shape finding needs both at once.
            result = EnrichWithUtilizationSamples(result, cpuSample, gpuSample);

            progress?.Report(Stage(DeepDiagnosisStage.BuildingReport, "Generating result…"));
            // BuildingReport and Completed are reported back to back once every measurement is
            // done.
            progress?.Report(Stage(DeepDiagnosisStage.Completed, "Completed"));

            return new DeepDiagnosisSession
            {
                RunId = runId,
                StartedAt = startedAt,
                CompletedAt = DateTimeOffset.Now,
                CategoriesRequested = categoriesRequested,
                State = DiagnosisSessionState.Completed,
                Result = result,
                StoragePerformanceTestIncluded = includeStoragePerformanceTest,
                StoragePerformanceResult = perfResult
            };
        }
        catch (OperationCanceledException)
        {
            // Cancellation from any stage lands here; the session carries no Result and no
            // StoragePerformanceResult, even if the storage test had already finished.
            return new DeepDiagnosisSession
            {
                RunId = runId,
                StartedAt = startedAt,
                CompletedAt = DateTimeOffset.Now,
                CategoriesRequested = categoriesRequested,
                State = DiagnosisSessionState.Cancelled,
                ErrorMessage = "Diagnosis cancelled by user."
            };
        }
        catch (Exception ex)
        {
            // Any other exception is logged with its details, while the session only gets a
            // generic message.
            m_logger.Error(ex, "Deep Diagnosis session failed.");
            return new DeepDiagnosisSession
            {
                RunId = runId,
                StartedAt = startedAt,
                CompletedAt = DateTimeOffset.Now,
                CategoriesRequested = categoriesRequested,
                State = DiagnosisSessionState.Failed,
                ErrorMessage = "An error occurred while running diagnostics."
            };
        }
    }

    /// <summary>
    /// Adds an optional storage performance finding on top of the findings already present
    /// for the same run. Uses the exact same measurement the user triggered — never a second,
    /// divergent test.
    /// </summary>
    private async Task<DiagnosticRunResult> EnrichStorageCategoryWithPerformanceAsync(
        DiagnosticRunResult result,
        StoragePerformanceResult perfResult,
        string driveLetter,
        CancellationToken cancellationToken)
    {
        // Re-read the live link state for this already-tested drive rather than reconstructing it.
        var disks = await m_storageInventory.GetDisksAsync(cancellationToken).ConfigureAwait(false);
        // The disk is found by matching any of its volumes to the tested drive letter, ignoring
        // case; the first matching disk wins.
        var disk = disks.FirstOrDefault(d => d.Volumes.Any(v => string.Equals(v.DriveLetter, driveLetter, StringComparison.OrdinalIgnoreCase)));
        if (disk is null)
        {
            // If no disk owns the drive letter, the run result is returned without a storage
            // performance finding.
            return result;
        }

        // Free space is summed across all volumes of the disk, not just the tested one: two
        // volumes with 50 and 30 GB free of 100 and 100 GB give 80/200 = 40%.
        var freeBytes = disk.Volumes.Sum(v => v.FreeBytes);
        var totalBytes = disk.Volumes.Sum(v => v.TotalBytes);
        // A disk reporting zero total bytes yields null instead of dividing by zero.
        double? spaceFreePercent = totalBytes > 0 ? (double) freeBytes / totalBytes * 100 : null;

        var driveLabel = StorageDiagnosticRules.BuildDriveLabel(disk.FriendlyName, disk.DeviceId);

        bool? backgroundLoadSuspected = null;
        try
        {
            // A DeviceId that is not an integer makes int.Parse throw, which the catch turns into
            // a null (unknown) background-load result.
            backgroundLoadSuspected = m_backgroundLoadReader.TryDetectBackgroundLoad(int.Parse(disk.DeviceId));
        }
        catch (Exception ex)
        {
            m_logger.Warning("Could not check for background disk activity.", ("error", ex.Message));
        }

        var performanceFinding = StorageDiagnosticRules.EvaluatePerformance(
            disk.DeviceId,
            driveLabel,
            perfResult,
            disk.Link.CurrentLink,
            disk.Link.CurrentLinkDetection,
            disk.BusType,
            disk.Health,
            spaceFreePercent,
            backgroundLoadSuspected,
            DateTimeOffset.Now);

        // Only the Storage category is touched; ReplaceFindings leaves the others as they were.
        return ReplaceFindings(result, DiagnosticCategory.Storage, new[] { performanceFinding });
    }

    private async Task<SampledMetric?> TrySampleCpuUtilizationAsync(CancellationToken cancellationToken)
    {
        try
        {
            // With the two-second window and no explicit count, the sampler takes Math.Max(4, 1) =
            // 4 readings 500 ms apart.
            return await m_cpuUtilizationSampler.TrySampleAsync(UtilizationSamplingWindow, cancellationToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // Cancellation passes through so RunAsync's handler can mark the session Cancelled.
            throw;
        }
        catch (Exception ex)
        {
            m_logger.Warning("Could not sample CPU utilization for Deep Diagnosis.", ("error", ex.Message));
            // Any other failure becomes a missing sample, which the enrichment step tolerates.
            return null;
        }
    }

    private async Task<SampledMetric?> TrySampleGpuUtilizationAsync(CancellationToken cancellationToken)
    {
        try
        {
            return await m_gpuUtilizationReader.TrySampleOverallUtilizationAsync(UtilizationSamplingWindow, cancellationToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            m_logger.Warning("Could not read GPU utilization for Deep Diagnosis.", ("error", ex.Message));
            // A null GPU sample still flows on to the Graphics evaluation below.
            return null;
        }
    }

    /// <summary>
    /// Adds sampled utilization findings to the CPU and Graphics categories. Each one
    /// replaces any pre-existing finding with the same <c>FindingId</c>, so a later re-run
    /// never duplicates. A missing sample never fails the diagnosis.
    /// </summary>
    private DiagnosticRunResult EnrichWithUtilizationSamples(
        DiagnosticRunResult result,
        SampledMetric? cpuSample,
        SampledMetric? gpuSample)
    {
        // One timestamp is shared by every finding and observation built in this pass.
        var now = DateTimeOffset.Now;

        var cpuFindings = new List<DiagnosticFinding>();
        if (cpuSample is not null)
        {
            // The CPU utilization finding is added only when a sample exists.
            cpuFindings.Add(CpuDiagnosticRules.EvaluateSampledUtilization(cpuSample, now));
        }

        // Workload-shape detection consumes only the CPU and GPU measurements already
        // collected here.
        var cpuObservation = cpuSample is null ? null : new PerformanceObservation
        {
            Metric = "CPU Utilization",
            Value = cpuSample.Average,
            Unit = "%",
            SamplingDuration = cpuSample.Duration,
            Timestamp = now,
            Source = "CpuUtilizationSampler",
            Confidence = ConfidenceLevel.Real
        };
        var gpuObservation = gpuSample is null ? null : new PerformanceObservation
        {
            Metric = "GPU Utilization",
            Value = gpuSample.Average,
            Unit = "%",
            SamplingDuration = gpuSample.Duration,
            Timestamp = now,
            Source = "GpuUtilizationReader",
            Confidence = ConfidenceLevel.High
        };

        // Either observation may be null; whatever the rule returns for that case, a null finding
        // is simply skipped.
        var workloadShapeFinding = CorrelationRules.EvaluateWorkloadShape(cpuObservation, gpuObservation, now);
        if (workloadShapeFinding is not null)
        {
            cpuFindings.Add(workloadShapeFinding);
        }

        // When there is neither a CPU sample nor a workload-shape finding, the CPU category is
        // left exactly as the hardware run produced it.
        if (cpuFindings.Count > 0)
        {
            result = ReplaceFindings(result, DiagnosticCategory.Cpu, cpuFindings);
        }

        // Unlike the CPU path, this runs even when gpuSample is null, so the Graphics category
        // always receives whatever the rule yields for a missing sample.
        result = ReplaceFindings(result, DiagnosticCategory.Graphics, new[] { GraphicsDiagnosticRules.EvaluateUtilization(gpuSample, now) });
        return result;
    }

    /// <summary>
    /// Returns a copy of <paramref name="result"/> with <paramref name="category"/>'s findings
    /// replaced: every previously existing finding with the same <c>FindingId</c> as one in
    /// <paramref name="newFindings"/> is dropped first, so a repeated run never duplicates a
    /// finding, and no other category's data is disturbed.
    /// </summary>
    private static DiagnosticRunResult ReplaceFindings(
        DiagnosticRunResult result,
        DiagnosticCategory category,
        IReadOnlyList<DiagnosticFinding> newFindings)
    {
        var categoryResult = result.Categories.FirstOrDefault(c => c.Category == category);
        // A category absent from the run result means nothing is added and the original object is
        // returned.
        if (categoryResult is null)
        {
            return result;
        }

        var newIds = newFindings.Select(f => f.FindingId).ToHashSet();
        // Kept findings keep their order and new ones are appended: existing IDs {A, B} merged
        // with a new finding of ID B give A then the new B, with the old B dropped.
        var mergedFindings = categoryResult.Findings.Where(f => !newIds.Contains(f.FindingId)).Concat(newFindings).ToList();

        // The category status is recomputed from the merged list, so a new finding can raise or
        // lower it.
        var updatedCategory = new DiagnosticCategoryResult
        {
            Category = category,
            Status = DiagnosticRollup.ComputeCategoryStatus(mergedFindings),
            Findings = mergedFindings
        };

        // Category order is preserved; only the matching entry is swapped.
        var updatedCategories = result.Categories.Select(c => c.Category == category ? updatedCategory : c).ToList();

        // The overall status is recomputed from all category statuses, while CompletedAt and
        // IsMockData are copied from the hardware run.
        return new DiagnosticRunResult
        {
            OverallStatus = DiagnosticRollup.ComputeOverallStatus(updatedCategories.Select(c => c.Status).ToList()),
            Categories = updatedCategories,
            CompletedAt = result.CompletedAt,
            IsMockData = result.IsMockData
        };
    }

    private static DeepDiagnosisProgress Stage(DeepDiagnosisStage stage, string description) => new()
    {
        Stage = stage,
        Description = description
    };
}
