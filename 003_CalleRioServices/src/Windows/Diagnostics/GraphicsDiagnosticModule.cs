/*
 * Builds the Graphics category result from the GPU adapter list and a chassis check. It picks one
 * adapter and adds a driver finding, a hardware finding and a temperature finding for it. It then
 * adds a connection-risk finding computed from all adapters and whether the machine looks like a
 * laptop. A read failure is logged instead of thrown. The status is rolled up from whatever
 * findings were collected.
 */
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Services.Windows.Diagnostics;

/// <summary>
/// Graphics category: driver health, temperature, hardware summary, and connection-risk advisory.
/// </summary>
public sealed class GraphicsDiagnosticModule : IDiagnosticModule
{
    private readonly GpuRuntimeReader _runtimeReader;
    private readonly SystemChassisReader _chassisReader;
    private readonly IAppLogger _logger;

    public GraphicsDiagnosticModule(
        GpuRuntimeReader runtimeReader,
        SystemChassisReader chassisReader,
        IAppLogger logger)
    {
        _runtimeReader = runtimeReader;
        _chassisReader = chassisReader;
        _logger = logger;
    }

    public DiagnosticCategory Category => DiagnosticCategory.Graphics;

    public Task<DiagnosticCategoryResult> RunAsync(CancellationToken cancellationToken = default)
    {
        var observedAt = DateTimeOffset.Now;
        var findings = new List<DiagnosticFinding>();

        try
        {
            IReadOnlyList<GpuAdapterInfo> adapters = _runtimeReader.ReadAdapters();
            // An adapter flagged active wins, otherwise the first adapter is used; an empty list
            // yields null, so the three adapter findings are skipped.
            GpuAdapterInfo? active = adapters.FirstOrDefault(a => a.IsActive) ?? adapters.FirstOrDefault();

            if (active is not null)
            {
                findings.Add(GraphicsDiagnosticRules.EvaluateDriverState(active.Name, active.DriverStatus, observedAt));
                findings.Add(GraphicsDiagnosticRules.EvaluateHardwareSummary(active, observedAt));
                findings.Add(GraphicsDiagnosticRules.EvaluateTemperature(null, observedAt));
            }

            var isLaptop = _chassisReader.IsLikelyLaptop();
            // This runs even when no adapter was found; a null result means there is no
            // connection-risk finding to add.
            var connectionRiskFinding = GraphicsDiagnosticRules.EvaluateConnectionRisk(adapters, isLaptop, observedAt);
            if (connectionRiskFinding is not null)
            {
                findings.Add(connectionRiskFinding);
            }
        }
        catch (Exception ex)
        {
            // Findings added before the exception are kept, so the rolled-up status can rest on a
            // partial set.
            _logger.Warning("Graphics diagnostic could not read GPU state.", ("error", ex.Message));
        }

        return Task.FromResult(new DiagnosticCategoryResult
        {
            Category = DiagnosticCategory.Graphics,
            Status = DiagnosticRollup.ComputeCategoryStatus(findings),
            Findings = findings
        });
    }
}
