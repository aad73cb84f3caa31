/*
 * Produces the display category result by reading the current display mode and comparing it with
 * the preferred mode from the capability reader, which yields a single resolution finding. This
 * comparison runs only when both width and height are positive. A failed read of the current
 * settings is logged and leaves all three values null, so the module returns a result with no
 * findings instead of throwing. The category status is rolled up from whatever findings were
 * collected.
 */
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Services.Windows.Diagnostics;

public sealed class DisplayDiagnosticModule(
    MonitorInventoryReader monitorReader,
    DisplayCapabilityReader capabilityReader,
    IAppLogger logger) : IDiagnosticModule
{
    public DiagnosticCategory Category => DiagnosticCategory.Display;

    public Task<DiagnosticCategoryResult> RunAsync(CancellationToken cancellationToken = default)
    {
        var evaluatedAt = DateTimeOffset.Now;
        var findings = new List<DiagnosticFinding>();

        (int? width, int? height, int? hz) current = (null, null, null);
        try { current = monitorReader.TryGetCurrentDisplaySettings(); }
        catch (Exception ex) { logger.Warning("Display diagnostic could not read current display settings.", ("error", ex.Message)); }

        // The property patterns reject both null and non-positive values, so a failed read or a
        // mode such as (0, 1080, 60) skips the evaluation. Refresh rate is not checked and may
        // reach the rules as null.
        if (current.width is > 0 && current.height is > 0)
        {
            var (nativeWidth, nativeHeight, nativeRefreshHz, source) = capabilityReader.TryGetPreferredMode();
            findings.Add(DisplayDiagnosticRules.EvaluateResolution(
                current.width.Value,
                current.height.Value,
                current.hz,
                nativeWidth,
                nativeHeight,
                nativeRefreshHz,
                source,
                evaluatedAt));
        }

        // All work is synchronous, so the returned task is already completed and the cancellation
        // token is never consulted.
        return Task.FromResult(new DiagnosticCategoryResult
        {
            Category = DiagnosticCategory.Display,
            Status = DiagnosticRollup.ComputeCategoryStatus(findings),
            Findings = findings,
        });
    }
}
