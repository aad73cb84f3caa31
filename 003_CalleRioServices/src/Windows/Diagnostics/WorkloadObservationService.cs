/*
 * Runs one timed observation of how the machine behaves under the user's current workload and
 * returns the outcome as a session record instead of throwing. RunAsync reads display settings
 * first, then awaits the CPU and GPU samplers together for the requested duration, then reads CPU
 * temperature and memory status once. Each reading that came back is wrapped as a
 * PerformanceObservation sharing one timestamp, and the static rule classes turn them into
 * findings. Cancellation yields a Cancelled session and any other exception a Failed one, both
 * without observations or findings, and progress stages are reported along the way through the
 * optional callback.
 */
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Services.Windows.Diagnostics;

/// <summary>
/// Orchestrates a workload observation run: samples CPU utilization and GPU utilization
/// concurrently, takes single snapshots of thermal and memory availability, then
/// correlates all observed metrics against rule constants to produce a
/// <see cref="WorkloadObservationSession"/>.
/// </summary>
/// <remarks>
/// CPU and GPU sampling run concurrently via <see cref="Task.WhenAll"/> for the user-requested
/// observation window. Memory and thermal are single on-demand snapshots. Reader failures
/// are logged and do not abort the run.
/// </remarks>
public sealed class WorkloadObservationService : IWorkloadObservationService
{
    /// <summary>
    /// Readers are held for the service's lifetime; only the CPU and GPU ones are awaited, the rest
    /// are called synchronously inside RunAsync.
    /// </summary>
    private readonly CpuUtilizationSampler _cpuSampler;
    private readonly GpuUtilizationReader _gpuReader;
    private readonly MemoryRuntimeReader _memoryReader;
    private readonly CpuRuntimeReader _cpuRuntimeReader;
    private readonly MonitorInventoryReader _monitorReader;
    private readonly IAppLogger _logger;

    /// <summary>Initializes a new instance of <see cref="WorkloadObservationService"/>.</summary>
    public WorkloadObservationService(
        CpuUtilizationSampler cpuSampler,
        GpuUtilizationReader gpuReader,
        MemoryRuntimeReader memoryReader,
        CpuRuntimeReader cpuRuntimeReader,
        MonitorInventoryReader monitorReader,
        IAppLogger logger)
    {
        _cpuSampler = cpuSampler;
        _gpuReader = gpuReader;
        _memoryReader = memoryReader;
        _cpuRuntimeReader = cpuRuntimeReader;
        _monitorReader = monitorReader;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<WorkloadObservationSession> RunAsync(
        TimeSpan duration,
        IProgress<WorkloadObservationProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        // The id is formatted as 32 hex digits without hyphens; it and startedAt are taken outside
        // the try so that cancelled and failed sessions carry them too.
        var runId = Guid.NewGuid().ToString("N");
        var startedAt = DateTimeOffset.Now;

        try
        {
            progress?.Report(Stage(WorkloadObservationStage.Starting, "Preparing…"));
            // A token already cancelled before the run ends it here, before any reader is touched,
            // through the cancellation catch below.
            cancellationToken.ThrowIfCancellationRequested();

            // Snapshot display context before sampling begins — display mode does not
            // change during a short observation window, so takes one snapshot.
            (int? DisplayWidth, int? DisplayHeight, int? RefreshRateHz) displaySettings = (null, null, null);
            // On failure the tuple stays all-null, and those nulls are passed unchanged to
            // EvaluateDisplayContext and stored on the session.
            try { displaySettings = _monitorReader.TryGetCurrentDisplaySettings(); }
            catch (Exception ex)
            {
                // Display settings failure is non-fatal.
                _logger.Warning(
                    "Workload observation could not read current display settings.",
                    ("error", ex.Message));
            }

            // The format rounds to whole seconds, so a duration of 30.4 s shows as "30s".
            progress?.Report(Stage(WorkloadObservationStage.SamplingActivity,
                $"Sampling for {duration.TotalSeconds:0}s — use your PC normally now…"));

            // Sample CPU and GPU concurrently — neither blocks the other.
            var cpuTask = _cpuSampler.TrySampleAsync(duration, cancellationToken);
            var gpuTask = _gpuReader.TrySampleOverallUtilizationAsync(duration, cancellationToken);
            // If either sampler throws, this await rethrows and the catch blocks decide the
            // session state; the per-reader guards used for display, temperature and memory do not
            // cover these two calls.
            await Task.WhenAll(cpuTask, gpuTask).ConfigureAwait(false);

            // Result does not block here because WhenAll has already completed both tasks
            // successfully; either value may be null, meaning that sampler produced no reading.
            var cpu = cpuTask.Result;
            var gpu = gpuTask.Result;

            // Snapshot thermal and memory after the sampling window closes, so the
            // values reflect sustained load rather than idle ambient.
            double? cpuTemp = null;
            try { cpuTemp = _cpuRuntimeReader.TryReadTemperatureCelsius(); }
            catch (Exception ex)
            {
                // Thermal failure is non-fatal.
                _logger.Warning(
                    "Workload observation could not read CPU temperature.",
                    ("error", ex.Message));
            }

            (long TotalPhysicalBytes, long AvailablePhysicalBytes)? mem = null;
            try { mem = _memoryReader.TryReadMemoryStatus(); }
            catch (Exception ex)
            {
                _logger.Warning(
                    "Workload observation could not read memory status.",
                    ("error", ex.Message));
            }

            progress?.Report(Stage(WorkloadObservationStage.Summarizing, "Generating result…"));

            // One clock read stamps every observation and finding and also becomes CompletedAt, so
            // they all agree.
            var now = DateTimeOffset.Now;

            // A null sample yields a null observation, which is still handed to the shape rule.
            var cpuObs = cpu is null ? null : new PerformanceObservation
            {
                Metric           = "CPU Utilization",
                Value            = cpu.Average,
                Unit             = "%",
                SamplingDuration = cpu.Duration,
                Timestamp        = now,
                Source           = nameof(CpuUtilizationSampler),
                Confidence       = ConfidenceLevel.High
            };

            var gpuObs = gpu is null ? null : new PerformanceObservation
            {
                Metric           = "GPU Utilization",
                Value            = gpu.Average,
                Unit             = "%",
                SamplingDuration = gpu.Duration,
                Timestamp        = now,
                Source           = nameof(GpuUtilizationReader),
                Confidence       = ConfidenceLevel.Medium    // platform-variable counter
            };

            double? memAvailPercent = null;
            PerformanceObservation? memObs = null;
            // The pattern needs a status and a positive total, which also keeps the division from
            // dividing by zero; for 16 GiB total and 4 GiB available the value is 4 / 16 * 100 =
            // 25.0.
            if (mem is { TotalPhysicalBytes: > 0 } m)
            {
                memAvailPercent  = (double)m.AvailablePhysicalBytes / m.TotalPhysicalBytes * 100.0;
                memObs = new PerformanceObservation
                {
                    Metric           = "Memory Available",
                    Value            = memAvailPercent.Value,
                    Unit             = "%",
                    SamplingDuration = TimeSpan.Zero,   // on-demand snapshot, no sampling window
                    Timestamp        = now,
                    Source           = nameof(MemoryRuntimeReader),
                    Confidence       = ConfidenceLevel.High
                };
            }

            // The shape finding and the display finding are always added, memory and thermal
            // findings only when their rule returns one, so the list holds two to four entries in
            // the order shape, memory, display, thermal.
            var findings = new List<DiagnosticFinding>
            {
                WorkloadCorrelationRules.EvaluateCpuGpuShape(cpuObs, gpuObs, now)
            };

            // memAvailPercent is null when no usable status was read; a null result from the rule
            // adds nothing.
            var memFinding = WorkloadCorrelationRules.EvaluateMemoryPressure(memAvailPercent, now);
            if (memFinding is not null)
                findings.Add(memFinding);

            findings.Add(WorkloadCorrelationRules.EvaluateDisplayContext(
                displaySettings.DisplayWidth,
                displaySettings.DisplayHeight,
                displaySettings.RefreshRateHz,
                now));

            // Thermal correlation uses the post-load CPU temperature reading and the
            // mean CPU utilization sampled over the full observation window.
            var thermalCorrelation = ThermalCorrelationRules.EvaluateCorrelation(
                new ThermalReading
                {
                    Source    = ThermalSource.CpuTemp,
                    Celsius   = cpuTemp,
                    Detection = cpuTemp.HasValue
                        ? DetectionMethod.HardwareSensor
                        : DetectionMethod.SourceUnavailable
                },
                cpu?.Average,
                now);

            // The thermal rule received SourceUnavailable when no temperature was read and a null
            // utilization when the CPU sampler returned nothing; a null result adds no finding.
            if (thermalCorrelation is not null)
                findings.Add(thermalCorrelation);

            // Completed is reported only on this path; cancelled and failed runs stop at whichever
            // stage was last reported.
            progress?.Report(Stage(WorkloadObservationStage.Completed, "Completed"));

            return new WorkloadObservationSession
            {
                RunId              = runId,
                StartedAt          = startedAt,
                CompletedAt        = now,
                DurationRequested  = duration,
                State              = WorkloadObservationState.Completed,
                CpuUtilization     = cpuObs,
                GpuUtilization     = gpuObs,
                MemoryAvailable    = memObs,
                DisplayWidth       = displaySettings.DisplayWidth,
                DisplayHeight      = displaySettings.DisplayHeight,
                DisplayRefreshHz   = displaySettings.RefreshRateHz,
                Findings           = findings
            };
        }
        catch (OperationCanceledException)
        {
            // Catches cancellation from the token check or from either sampler; the session
            // carries no observations, findings or display values, and nothing is logged.
            return new WorkloadObservationSession
            {
                RunId             = runId,
                StartedAt         = startedAt,
                CompletedAt       = DateTimeOffset.Now,
                DurationRequested = duration,
                State             = WorkloadObservationState.Cancelled,
                ErrorMessage      = "Workload observation cancelled by user."
            };
        }
        catch (Exception ex)
        {
            // The exception is logged in full while the returned message stays generic;
            // CompletedAt reads the clock again because now may not have been set when the failure
            // happened.
            _logger.Error(ex, "Workload observation session failed.");
            return new WorkloadObservationSession
            {
                RunId             = runId,
                StartedAt         = startedAt,
                CompletedAt       = DateTimeOffset.Now,
                DurationRequested = duration,
                State             = WorkloadObservationState.Failed,
                ErrorMessage      = "An error occurred while observing workload activity."
            };
        }
    }

    /// <summary>
    /// Builds the progress payload for one stage; it is only invoked when a progress sink was
    /// supplied, because each call site uses progress?.Report.
    /// </summary>
    private static WorkloadObservationProgress Stage(WorkloadObservationStage stage, string description)
        => new()
        {
            Stage       = stage,
            Description = description
        };
}
