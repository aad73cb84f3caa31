/*
 * Produces the driver category result as one problem-device finding, built from the device names
 * the problem-device reader reports once it is given the active GPU's name. Adapter reading and
 * device enumeration share one try block, so a failure in either is logged and leaves the result
 * with no findings.
 */
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Services.Windows.Diagnostics;

public sealed class DriverDiagnosticModule(
    PnpProblemDeviceReader problemDeviceReader,
    GpuRuntimeReader gpuReader,
    IAppLogger logger) : IDiagnosticModule
{
    public DiagnosticCategory Category => DiagnosticCategory.Driver;

    public Task<DiagnosticCategoryResult> RunAsync(CancellationToken cancellationToken = default)
    {
        var evaluatedAt = DateTimeOffset.Now;
        var findings = new List<DiagnosticFinding>();

        try
        {
            // The active adapter is the first one whose current horizontal resolution is positive.
            // If none qualifies, the name is null and passed on as null.
            var activeGpuName = gpuReader.ReadAdapters().FirstOrDefault(a => a.IsActive)?.Name;
            var problemNames = problemDeviceReader.GetProblemDeviceNames(activeGpuName);
            findings.Add(DriverDiagnosticRules.EvaluateProblemDevices(problemNames, evaluatedAt));
        }
        catch (Exception ex)
        {
            logger.Warning("Driver diagnostic could not enumerate devices.", ("error", ex.Message));
        }

        return Task.FromResult(new DiagnosticCategoryResult
        {
            Category = DiagnosticCategory.Driver,
            Status = DiagnosticRollup.ComputeCategoryStatus(findings),
            Findings = findings,
        });
    }
}
