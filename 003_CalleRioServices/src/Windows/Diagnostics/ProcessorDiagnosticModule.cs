using System.Runtime.Versioning;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Services.Windows.Diagnostics;

/// <summary>
/// CPU diagnostic module. Produces a deterministic finding set from local, non-invasive
/// WMI/CIM probes and routes every outcome through the pure
/// <see cref="CpuDiagnosticRules"/> decision table so the same inputs always produce the same
/// verdict. The CPU reads share one swallowing try/catch: a failing probe is logged and the
/// values not yet read stay unknown, so the module never crashes.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class ProcessorDiagnosticModule : IDiagnosticModule
{
    private readonly CpuRuntimeReader _runtimeReader;
    private readonly IAppLogger _logger;

    /// <summary>Initializes the module.</summary>
    public ProcessorDiagnosticModule(CpuRuntimeReader runtimeReader, IAppLogger logger)
    {
        _runtimeReader = runtimeReader;
        _logger = logger;
    }

    /// <summary>CPU diagnostic category identity.</summary>
    public DiagnosticCategory Category => DiagnosticCategory.Cpu;

    /// <summary>
    /// Captures status, current load, temperature, and clock speed through the runtime reader,
    /// evaluates each observation together with throttling (not measured), and returns an ordered
    /// finding list with a worst-severity rolled-up category status.
    /// </summary>
    public Task<DiagnosticCategoryResult> RunAsync(CancellationToken cancellationToken = default)
    {
        // One timestamp shared by every finding in this run keeps them consistent with each other.
        var now = DateTimeOffset.Now;

        string? status = null;
        int? load = null;
        double? tempCelsius = null;
        (int? maxMhz, int? currentMhz) clock = (null, null);

        // The reads run in order inside one try, so a throw part-way leaves the later values null.
        // For example, a temperature failure also leaves the clock unknown while status and load
        // are kept.
        try
        {
            (status, load) = _runtimeReader.ReadStatusAndLoad();
            tempCelsius = _runtimeReader.TryReadTemperatureCelsius();
            clock = _runtimeReader.ReadClockSpeeds();
        }
        catch (Exception ex)
        {
            _logger.Warning("Processor diagnostic could not read CPU state.", ("error", ex.Message));
        }

        // Every evaluator runs even when its input is null; each turns a missing value into its
        // own finding. The list order here is the order of the findings in the report.
        var findings = new List<DiagnosticFinding>
        {
            CpuDiagnosticRules.EvaluateStatus(status, now),
            CpuDiagnosticRules.EvaluateCurrentLoad(load, now),
            CpuDiagnosticRules.EvaluateTemperature(tempCelsius, now),
            CpuDiagnosticRules.EvaluateClockSpeed(clock.maxMhz, clock.currentMhz, now),
            CpuDiagnosticRules.EvaluateThrottling(null, now),
        };

        // The work is synchronous; the token is not observed, and the result is wrapped in a
        // completed task.
        return Task.FromResult(new DiagnosticCategoryResult
        {
            Category = Category,
            Status = DiagnosticRollup.ComputeCategoryStatus(findings),
            Findings = findings,
        });
    }
}
