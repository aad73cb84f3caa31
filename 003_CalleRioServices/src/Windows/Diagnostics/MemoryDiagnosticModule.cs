using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Services.Windows.Diagnostics;

/// <summary>
/// Memory diagnostic module. Reads the installed modules (Win32_PhysicalMemory), the current
/// physical memory totals (Win32_OperatingSystem) and the recent WHEA hardware-error count, and
/// routes every outcome through the pure <see cref="MemoryDiagnosticRules"/> decision table. Each
/// reader has its own swallowing try/catch: a failing read is logged and its values stay unknown,
/// so the module never crashes.
/// </summary>
public sealed class MemoryDiagnosticModule : IDiagnosticModule
{
    private readonly RamInventoryReader _ramReader;
    private readonly MemoryRuntimeReader _runtimeReader;
    private readonly HardwareErrorLogReader _errorLogReader;
    private readonly IAppLogger _logger;

    /// <summary>Initializes the module.</summary>
    public MemoryDiagnosticModule(
        RamInventoryReader ramReader,
        MemoryRuntimeReader runtimeReader,
        HardwareErrorLogReader errorLogReader,
        IAppLogger logger)
    {
        _ramReader = ramReader;
        _runtimeReader = runtimeReader;
        _errorLogReader = errorLogReader;
        _logger = logger;
    }

    /// <summary>Memory diagnostic category identity.</summary>
    public DiagnosticCategory Category => DiagnosticCategory.Memory;

    /// <summary>
    /// Evaluates installed capacity, current usage, module configuration, channel mode and the
    /// hardware error log, and returns the findings with a worst-severity rolled-up category status.
    /// </summary>
    public Task<DiagnosticCategoryResult> RunAsync(CancellationToken cancellationToken = default)
    {
        var now = DateTimeOffset.Now;

        IReadOnlyList<RamModuleInfo> modules = Array.Empty<RamModuleInfo>();
        try
        {
            modules = _ramReader.GetModuleDetails();
        }
        catch (Exception ex)
        {
            _logger.Warning("Memory diagnostic could not read memory modules.", ("error", ex.Message));
        }

        (long TotalPhysicalBytes, long AvailablePhysicalBytes)? status = null;
        try
        {
            status = _runtimeReader.TryReadMemoryStatus();
        }
        catch (Exception ex)
        {
            _logger.Warning("Memory diagnostic could not read memory usage.", ("error", ex.Message));
        }

        int? wheaEventCount = null;
        try
        {
            wheaEventCount = _errorLogReader.TryGetRecentWheaEventCount();
        }
        catch (Exception ex)
        {
            _logger.Warning("Memory diagnostic could not read the hardware error log.", ("error", ex.Message));
        }

        var findings = new List<DiagnosticFinding>();

        // Installed capacity is the sum of the module capacities; with no capacity reported
        // there is nothing to state, and the module configuration finding says so.
        var installedBytes = modules.Sum(m => m.CapacityBytes ?? 0);
        if (installedBytes > 0)
        {
            findings.Add(MemoryDiagnosticRules.EvaluateCapacity(installedBytes, modules.Count, now));
        }

        // A zero total is the rule's "unable to determine" input.
        findings.Add(MemoryDiagnosticRules.EvaluatePressure(
            status?.TotalPhysicalBytes ?? 0,
            status?.AvailablePhysicalBytes ?? 0,
            now));
        findings.Add(MemoryDiagnosticRules.EvaluateModuleConfiguration(modules, now));
        findings.Add(MemoryDiagnosticRules.EvaluateChannelMode(now));
        findings.Add(MemoryDiagnosticRules.EvaluateHardwareErrorLog(wheaEventCount, now));

        // The work is synchronous; the token is not observed.
        return Task.FromResult(new DiagnosticCategoryResult
        {
            Category = Category,
            Status = DiagnosticRollup.ComputeCategoryStatus(findings),
            Findings = findings,
        });
    }
}
