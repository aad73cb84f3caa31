/*
 * Runs one timed performance session and turns its readings into a correlated result. It first
 * reads the display settings, then runs five samplers concurrently for the requested duration,
 * then takes single-shot reads of CPU temperature and clocks, memory, VRAM, network adapters and
 * Windows Update signals. Each display and single-shot read has its own try/catch that logs a
 * warning and keeps a null or empty default. All readings, plus the last cached Storage Health
 * category, go into one PerformanceEvidence that PerformanceCorrelationEngine.Evaluate scores.
 * Progress goes through Preparing, Sampling, Finalizing and Completed, and a cancellation or
 * exception becomes a Cancelled or Failed session instead of propagating.
 */
using System.Linq;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Services.Windows.Diagnostics;

public sealed class PerformanceIntelligenceService : IPerformanceIntelligenceService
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
    private readonly DisplayCapabilityReader _displayCapabilityReader;
    private readonly NetworkInventoryReader _networkInventoryReader;
    private readonly WindowsUpdateReader _windowsUpdateReader;
    /// <summary>
    /// Only read here: the most recent diagnostic run supplies the Storage Health status and
    /// findings, so storage health is not evaluated again.
    /// </summary>
    private readonly IDiagnosticRunCache _runCache;
    private readonly IAppLogger _logger;

    public PerformanceIntelligenceService(
        CpuUtilizationSampler cpuSampler,
        GpuUtilizationReader gpuReader,
        MemoryRuntimeReader memoryReader,
        CpuRuntimeReader cpuRuntimeReader,
        GpuRuntimeReader gpuRuntimeReader,
        GpuVramUsageReader vramUsageReader,
        StorageActivityReader storageActivityReader,
        PagingActivityReader pagingActivityReader,
        MonitorInventoryReader monitorReader,
        DisplayCapabilityReader displayCapabilityReader,
        NetworkInventoryReader networkInventoryReader,
        WindowsUpdateReader windowsUpdateReader,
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
        _displayCapabilityReader = displayCapabilityReader;
        _networkInventoryReader = networkInventoryReader;
        _windowsUpdateReader = windowsUpdateReader;
        _runCache = runCache;
        _logger = logger;
    }

    /// <summary>
    /// Returns a Completed session with a Result, or a Cancelled or Failed session with an
    /// ErrorMessage and no Result. duration goes unchanged to every sampler, and the Sampling
    /// message rounds it to whole seconds, so 29.6 s shows as "30s".
    /// </summary>
    public async Task<PerformanceSession> RunAsync(
        TimeSpan duration,
        IProgress<PerformanceSessionProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        // The "N" format gives 32 hex digits without hyphens, and this one id is used for every
        // outcome of the run.
        var runId = Guid.NewGuid().ToString("N");
        var startedAt = DateTimeOffset.Now;

        try
        {
            progress?.Report(Stage(PerformanceSessionStage.Preparing, "Preparing…"));
            // Checked before any reader runs, so an already-cancelled token reaches the
            // OperationCanceledException catch and returns Cancelled with nothing read.
            cancellationToken.ThrowIfCancellationRequested();

            // Failure never aborts the session.
            (int? Width, int? Height, int? RefreshHz) currentDisplay = (null, null, null);
            try
            {
                currentDisplay = _monitorReader.TryGetCurrentDisplaySettings();
            }
            catch (Exception ex)
            {
                _logger.Warning("Advanced Performance session could not read current display settings.", ("error", ex.Message));
            }

            (int? Width, int? Height, int? RefreshHz, DetectionMethod Detection) displayMode = (null, null, null, DetectionMethod.Preferred);
            try
            {
                // If this throws, Detection stays DetectionMethod.Preferred and the width, height
                // and refresh rate all stay null.
                displayMode = _displayCapabilityReader.TryGetPreferredMode();
            }
            catch (Exception ex)
            {
                _logger.Warning("Advanced Performance session could not read the display's preferred mode.", ("error", ex.Message));
            }

            progress?.Report(Stage(
                PerformanceSessionStage.Sampling,
                $"Sampling for {duration.TotalSeconds:0}s — use your PC normally now…"));

            // Independent samplers run concurrently.
            var cpuTask = _cpuSampler.TrySampleAsync(duration, cancellationToken);
            var gpuTask = _gpuReader.TrySampleOverallUtilizationAsync(duration, cancellationToken);
            var cpuPeakTask = _cpuSampler.TrySamplePerCorePeakAsync(duration, cancellationToken);
            var storageTask = _storageActivityReader.TrySampleAverageActivityAsync(duration, cancellationToken);
            var pagingTask = _pagingActivityReader.TryDetectHighPagingAsync(duration, cancellationToken);

            // If any sampler faults or is cancelled, this await rethrows, and the outer catches
            // end the whole session as Failed or Cancelled, unlike the guarded single-shot reads
            // below.
            await Task.WhenAll(cpuTask, gpuTask, cpuPeakTask, storageTask, pagingTask).ConfigureAwait(false);

            // Reading Result does not block here, because WhenAll has already finished every task.
            var cpu = cpuTask.Result;
            var gpu = gpuTask.Result;
            var cpuPeak = cpuPeakTask.Result;
            var storage = storageTask.Result;
            var paging = pagingTask.Result;

            // Secondary single-shot reads after sampling.
            double? cpuTemperature = null;
            try
            {
                cpuTemperature = _cpuRuntimeReader.TryReadTemperatureCelsius();
            }
            catch (Exception ex)
            {
                _logger.Warning("Advanced Performance session could not read CPU temperature.", ("error", ex.Message));
            }

            (int? MaxClockMHz, int? CurrentClockMHz) cpuClocks = (null, null);
            try
            {
                cpuClocks = _cpuRuntimeReader.ReadClockSpeeds();
            }
            catch (Exception ex)
            {
                _logger.Warning("Advanced Performance session could not read CPU clock speeds.", ("error", ex.Message));
            }

            (long TotalPhysicalBytes, long AvailablePhysicalBytes)? memory = null;
            try
            {
                memory = _memoryReader.TryReadMemoryStatus();
            }
            catch (Exception ex)
            {
                _logger.Warning("Advanced Performance session could not read memory status.", ("error", ex.Message));
            }

            long? vramUsed = null;
            try
            {
                vramUsed = _vramUsageReader.TryReadDedicatedUsageBytes();
            }
            catch (Exception ex)
            {
                _logger.Warning("Advanced Performance session could not read GPU memory usage.", ("error", ex.Message));
            }

            // Total GPU VRAM capacity, preferring a dedicated adapter.
            long? vramTotal = null;
            try
            {
                // Prefers the first dedicated adapter with a positive VRAM size and falls back to
                // the first positive size of any adapter. For example, [integrated 512 MB,
                // dedicated null, dedicated 8 GB] gives 8 GB, and with no positive size vramTotal
                // stays null.
                var adapters = _gpuRuntimeReader.ReadAdapters();
                var discrete = adapters
                    .Where(a => a.Classification == GpuClassification.DedicatedHardwareGpu)
                    .Select(a => a.VramBytes)
                    .FirstOrDefault(v => v is > 0);
                vramTotal = discrete ?? adapters.Select(a => a.VramBytes).FirstOrDefault(v => v is > 0);
            }
            catch (Exception ex)
            {
                _logger.Warning("Advanced Performance session could not read GPU VRAM capacity.", ("error", ex.Message));
            }

            // Starts empty, so a failed inventory read passes an empty list rather than null to
            // the evidence.
            IReadOnlyList<NetworkAdapterInfo> networkAdapters = Array.Empty<NetworkAdapterInfo>();
            try
            {
                networkAdapters = _networkInventoryReader.GetAdapters();
            }
            catch (Exception ex)
            {
                _logger.Warning("Advanced Performance session could not read network adapter inventory.", ("error", ex.Message));
            }

            bool? windowsRestartPending = null;
            bool? windowsUpdateServiceDisabled = null;
            try
            {
                // Both reads share one try: if this call throws, the service-disabled flag is
                // never read and both stay null, while a throw from the second call keeps this
                // value.
                windowsRestartPending = _windowsUpdateReader.TryGetRebootPending();
                windowsUpdateServiceDisabled = _windowsUpdateReader.TryGetServiceDisabled();
            }
            catch (Exception ex)
            {
                _logger.Warning("Advanced Performance session could not read Windows Update signals.", ("error", ex.Message));
            }

            progress?.Report(Stage(PerformanceSessionStage.Finalizing, "Generating result…"));

            var completedAt = DateTimeOffset.Now;
            // For example, 4 GB available of 16 GB total gives 25. A null status or a zero total
            // gives null, which also prevents a division by zero.
            double? memoryAvailablePercent = memory is { TotalPhysicalBytes: > 0 } m
                ? (double)m.AvailablePhysicalBytes / m.TotalPhysicalBytes * 100d
                : null;

            // Reuse the last Storage Health card status when available.
            var cachedStorage = _runCache.Last?
                .Categories.FirstOrDefault(c => c.Category == DiagnosticCategory.StorageHealth);

            // CachedStorageFindings falls back to an empty array when there is no cached run or
            // Storage Health category, and CpuTemperatureDetected simply mirrors whether a
            // temperature was read.
            var evidence = new PerformanceEvidence
            {
                Duration = duration,
                CpuAverage = cpu?.Average,
                CpuPeak = cpu?.Peak,
                CpuHighestCorePeak = cpuPeak,
                GpuAverage = gpu?.Average,
                GpuPeak = gpu?.Peak,
                MemoryAvailablePercent = memoryAvailablePercent,
                PagingActivityHigh = paging,
                VramUsedBytes = vramUsed,
                VramTotalBytes = vramTotal,
                StorageActivityPercent = storage,
                CachedStorageStatus = cachedStorage?.Status,
                CachedStorageFindings = cachedStorage?.Findings ?? Array.Empty<DiagnosticFinding>(),
                CpuTemperatureCelsius = cpuTemperature,
                CpuTemperatureDetected = cpuTemperature.HasValue,
                CpuMaxClockMHz = cpuClocks.MaxClockMHz,
                CpuCurrentClockMHz = cpuClocks.CurrentClockMHz,
                DisplayWidth = currentDisplay.Width,
                DisplayHeight = currentDisplay.Height,
                DisplayRefreshHz = currentDisplay.RefreshHz,
                DisplayPreferredRefreshHz = displayMode.RefreshHz,
                DisplayPreferredModeDetection = displayMode.Detection,
                NetworkAdapters = networkAdapters,
                WindowsRestartPending = windowsRestartPending,
                WindowsUpdateServiceDisabled = windowsUpdateServiceDisabled
            };

            // completedAt is taken once, before Evaluate runs, so the result and the session carry
            // the same completion time.
            var result = PerformanceCorrelationEngine.Evaluate(evidence, completedAt);

            progress?.Report(Stage(PerformanceSessionStage.Completed, "Completed"));

            return new PerformanceSession
            {
                RunId = runId,
                StartedAt = startedAt,
                CompletedAt = completedAt,
                DurationRequested = duration,
                State = PerformanceSessionState.Completed,
                Result = result
            };
        }
        catch (OperationCanceledException)
        {
            // Comes before the general catch, so cancellation from the token check or from any
            // sampler is not logged as an error. It has no Result.
            return new PerformanceSession
            {
                RunId = runId,
                StartedAt = startedAt,
                CompletedAt = DateTimeOffset.Now,
                DurationRequested = duration,
                State = PerformanceSessionState.Cancelled,
                ErrorMessage = "Advanced Performance session cancelled by user."
            };
        }
        catch (Exception ex)
        {
            // The full exception goes only to the log, and the session carries a fixed generic
            // message.
            _logger.Error(ex, "Advanced Performance session failed.");
            return new PerformanceSession
            {
                RunId = runId,
                StartedAt = startedAt,
                CompletedAt = DateTimeOffset.Now,
                DurationRequested = duration,
                State = PerformanceSessionState.Failed,
                ErrorMessage = "An error occurred while running the Advanced Performance session."
            };
        }
    }

    /// <summary>
    /// Builds the progress payload for each stage report, pairing the stage with its user-facing
    /// text.
    /// </summary>
    private static PerformanceSessionProgress Stage(PerformanceSessionStage stage, string description) =>
        new() { Stage = stage, Description = description };
}
