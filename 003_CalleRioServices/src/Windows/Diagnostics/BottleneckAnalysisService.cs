/*
 * Runs one timed workload observation and returns it as a session record. It reads the display
 * settings, samples CPU, per-core peak, GPU, storage and paging concurrently for the requested
 * duration, then takes one-shot CPU temperature, clock, memory and VRAM readings. Those inputs,
 * plus the storage category of the last cached diagnostic run, go to
 * BottleneckDiagnosticRules.Evaluate. Each one-shot reading has its own try/catch, so a failure
 * logs a warning and leaves that input null. Cancellation anywhere in the try yields a Cancelled
 * session and any other exception yields a Failed one, so callers get a session either way.
 * Progress moves through Starting, Sampling, Analyzing and Completed.
 */
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Services.Windows.Diagnostics;

/// <summary>
/// Observes real workload (CPU, GPU, memory, storage, paging) while the user
/// does their own work — see <see cref="IBottleneckAnalysisService"/>.
/// </summary>
public sealed class BottleneckAnalysisService : IBottleneckAnalysisService
{
    private readonly CpuUtilizationSampler _cpuSampler;
    private readonly GpuUtilizationReader _gpuReader;
    private readonly MemoryRuntimeReader _memoryReader;
    private readonly CpuRuntimeReader _cpuRuntimeReader;
    private readonly GpuRuntimeReader _gpuRuntimeReader;
    private readonly GpuVramUsageReader _vramUsageReader;
    private readonly StorageActivityReader _storageActivityReader;
    private readonly PagingActivityReader _pagingActivityReader;
    private readonly MonitorInventoryReader _monitorReader;
    private readonly IDiagnosticRunCache _runCache;
    private readonly IAppLogger _logger;

    public BottleneckAnalysisService(
        CpuUtilizationSampler cpuSampler,
        GpuUtilizationReader gpuReader,
        MemoryRuntimeReader memoryReader,
        CpuRuntimeReader cpuRuntimeReader,
        GpuRuntimeReader gpuRuntimeReader,
        GpuVramUsageReader vramUsageReader,
        StorageActivityReader storageActivityReader,
        PagingActivityReader pagingActivityReader,
        MonitorInventoryReader monitorReader,
        IDiagnosticRunCache runCache,
        IAppLogger logger)
    {
        _cpuSampler = cpuSampler;
        _gpuReader = gpuReader;
        _memoryReader = memoryReader;
        _cpuRuntimeReader = cpuRuntimeReader;
        _gpuRuntimeReader = gpuRuntimeReader;
        _vramUsageReader = vramUsageReader;
        _storageActivityReader = storageActivityReader;
        _pagingActivityReader = pagingActivityReader;
        _monitorReader = monitorReader;
        _runCache = runCache;
        _logger = logger;
    }

    public async Task<BottleneckAnalysisSession> RunAsync(
        TimeSpan duration,
        IProgress<BottleneckAnalysisProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        // The "N" format gives 32 hex digits with no hyphens. A new id is made on every call,
        // including runs that end cancelled or failed.
        string runId = Guid.NewGuid().ToString("N");
        var startedAt = DateTimeOffset.Now;

        try
        {
            progress?.Report(Stage(BottleneckAnalysisStage.Starting, "Preparing…"));
            // Checked before the display read and before sampling starts, so a token that is
            // already cancelled returns a Cancelled session without waiting out the duration.
            cancellationToken.ThrowIfCancellationRequested();

            // Read fresh at session start (not reused from an earlier run) —
            // changing resolution/refresh rate invalidates any earlier result.
            (int? displayWidth, int? displayHeight, int? displayRefresh) = (null, null, null);
            // A display read failure is logged and leaves width, height and refresh null, and the
            // run continues.
            try
            {
                (displayWidth, displayHeight, displayRefresh) = _monitorReader.TryGetCurrentDisplaySettings();
            }
            catch (Exception ex)
            {
                _logger.Warning(
                    "Bottleneck analysis could not read current display settings.",
                    ("error", ex.Message));
            }

            progress?.Report(Stage(
                BottleneckAnalysisStage.Sampling,
                $"Sampling for {duration.TotalSeconds:0}s — use your PC normally now…"));

            // All five samplers start before any await, so they observe the same window in
            // parallel. The session then takes about one duration rather than five back to back.
            // Two of them come from the same CPU sampler instance.
            var cpuTask = _cpuSampler.TrySampleAsync(duration, cancellationToken);
            var gpuTask = _gpuReader.TrySampleOverallUtilizationAsync(duration, cancellationToken);
            var perCorePeakTask = _cpuSampler.TrySamplePerCorePeakAsync(duration, cancellationToken);
            var storageActivityTask = _storageActivityReader.TrySampleAverageActivityAsync(duration, cancellationToken);
            var pagingHighTask = _pagingActivityReader.TryDetectHighPagingAsync(duration, cancellationToken);

            // If any sampler throws, the await rethrows. An OperationCanceledException reaches the
            // Cancelled branch and anything else reaches the Failed branch, so no partial result
            // is produced.
            await Task.WhenAll(cpuTask, gpuTask, perCorePeakTask, storageActivityTask, pagingHighTask)
                .ConfigureAwait(false);

            // Every task has completed after WhenAll, so Result returns without blocking.
            var cpu = cpuTask.Result;
            var gpu = gpuTask.Result;
            var perCorePeak = perCorePeakTask.Result;
            var storageActivity = storageActivityTask.Result;
            var pagingHigh = pagingHighTask.Result;

            // This and the readings below are taken once, after sampling ends, so they reflect the
            // end of the window rather than an average over it.
            double? cpuTemperature = null;
            try
            {
                cpuTemperature = _cpuRuntimeReader.TryReadTemperatureCelsius();
            }
            catch (Exception ex)
            {
                _logger.Warning(
                    "Bottleneck analysis could not read CPU temperature.",
                    ("error", ex.Message));
            }

            (int? cpuMaxClockMhz, int? cpuCurrentClockMhz) = (null, null);
            try
            {
                (cpuMaxClockMhz, cpuCurrentClockMhz) = _cpuRuntimeReader.ReadClockSpeeds();
            }
            catch (Exception ex)
            {
                _logger.Warning(
                    "Bottleneck analysis could not read CPU clock speeds.",
                    ("error", ex.Message));
            }

            (long TotalPhysicalBytes, long AvailablePhysicalBytes)? memoryStatus = null;
            try
            {
                memoryStatus = _memoryReader.TryReadMemoryStatus();
            }
            catch (Exception ex)
            {
                _logger.Warning(
                    "Bottleneck analysis could not read memory status.",
                    ("error", ex.Message));
            }

            long? vramUsedBytes = null;
            try
            {
                vramUsedBytes = _vramUsageReader.TryReadDedicatedUsageBytes();
            }
            catch (Exception ex)
            {
                _logger.Warning(
                    "Bottleneck analysis could not read GPU memory usage.",
                    ("error", ex.Message));
            }

            long? vramTotalBytes = null;
            try
            {
                IReadOnlyList<GpuAdapterInfo> adapters = _gpuRuntimeReader.ReadAdapters();
                // Prefers the first discrete adapter with a positive VRAM size, otherwise the
                // first adapter of any kind with one, otherwise null. Example: integrated adapter
                // at 512 MB listed first and a discrete one at 8 GB second gives 8 GB. With only
                // an integrated adapter, its 512 MB is used.
                vramTotalBytes = adapters
                                     .Where(a => a.Classification == GpuClassification.Discrete)
                                     .Select(a => a.VramBytes)
                                     .FirstOrDefault(v => v is > 0)
                                 ?? adapters.Select(a => a.VramBytes).FirstOrDefault(v => v is > 0);
            }
            catch (Exception ex)
            {
                _logger.Warning(
                    "Bottleneck analysis could not read GPU VRAM capacity.",
                    ("error", ex.Message));
            }

            progress?.Report(Stage(BottleneckAnalysisStage.Analyzing, "Generating result…"));

            // Taken after the one-shot reads, so it marks the end of all collection and is also
            // passed to Evaluate as the evaluation time.
            var completedAt = DateTimeOffset.Now;
            // The pattern requires a status with a positive total, so a missing status or a zero
            // total gives null instead of dividing by zero. Example: 16 GiB total and 4 GiB
            // available gives 4/16*100 = 25.0.
            double? memoryAvailablePercent = memoryStatus is { TotalPhysicalBytes: > 0 } m
                ? (double)m.AvailablePhysicalBytes / m.TotalPhysicalBytes * 100.0
                : null;

            // Storage health is not measured in this session; it comes from the last cached
            // diagnostic run. With no cached run, or none containing a Storage category, the
            // status is null and the findings are an empty list.
            DiagnosticRunResult? lastDiagnostic = _runCache.Last;
            DiagnosticCategoryResult? cachedStorage = lastDiagnostic?.Categories
                .FirstOrDefault(c => c.Category == DiagnosticCategory.Storage);

            // CpuTemperatureDetected is derived purely from whether the temperature read returned
            // a value, so a failed or missing reading counts as not detected.
            BottleneckAnalysisResult result = BottleneckDiagnosticRules.Evaluate(
                new BottleneckWorkloadContext
                {
                    Duration = duration,
                    CpuAverage = cpu?.Average,
                    CpuPeak = cpu?.Peak,
                    HighestLogicalProcessorUtilization = perCorePeak,
                    GpuAverage = gpu?.Average,
                    GpuPeak = gpu?.Peak,
                    MemoryAvailablePercent = memoryAvailablePercent,
                    PagingActivityHigh = pagingHigh,
                    VramUsedBytes = vramUsedBytes,
                    VramTotalBytes = vramTotalBytes,
                    StorageActivityPercent = storageActivity,
                    CachedStorageStatus = cachedStorage?.Status,
                    CachedStorageFindings = cachedStorage?.Findings ?? [],
                    CpuTemperatureCelsius = cpuTemperature,
                    CpuTemperatureDetected = cpuTemperature != null,
                    CpuMaxClockMHz = cpuMaxClockMhz,
                    CpuCurrentClockMHz = cpuCurrentClockMhz,
                    DisplayWidth = displayWidth,
                    DisplayHeight = displayHeight,
                    DisplayRefreshHz = displayRefresh,
                },
                completedAt);

            progress?.Report(Stage(BottleneckAnalysisStage.Completed, "Completed"));

            return new BottleneckAnalysisSession
            {
                RunId = runId,
                StartedAt = startedAt,
                CompletedAt = completedAt,
                DurationRequested = duration,
                State = BottleneckAnalysisState.Completed,
                Result = result,
            };
        }
        catch (OperationCanceledException)
        {
            // A cancelled session carries no Result, and its CompletedAt is the moment the
            // cancellation was handled.
            return new BottleneckAnalysisSession
            {
                RunId = runId,
                StartedAt = startedAt,
                CompletedAt = DateTimeOffset.Now,
                DurationRequested = duration,
                State = BottleneckAnalysisState.Cancelled,
                ErrorMessage = "Bottleneck analysis cancelled by user.",
            };
        }
        catch (Exception ex)
        {
            // The full exception goes to the log, while the session carries only a generic
            // message.
            _logger.Error(ex, "Bottleneck analysis session failed.");

            return new BottleneckAnalysisSession
            {
                RunId = runId,
                StartedAt = startedAt,
                CompletedAt = DateTimeOffset.Now,
                DurationRequested = duration,
                State = BottleneckAnalysisState.Failed,
                ErrorMessage = "An error occurred while analyzing workload bottlenecks.",
            };
        }
    }

    /// <summary>
    /// Builds one progress report; it is used only with the optional progress sink, which is
    /// skipped when null.
    /// </summary>
    private static BottleneckAnalysisProgress Stage(BottleneckAnalysisStage stage, string description) =>
        new() { Stage = stage, Description = description };
}
