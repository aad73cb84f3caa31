/*
 * Evaluates gaming readiness from the diagnostic run currently held in the cache, combined with a
 * fresh read of the display mode. A failed display read is logged, and evaluation proceeds with
 * width, height and refresh rate all null.
 */
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Services.Windows.Diagnostics;

public sealed class GamingReadinessService(
    IDiagnosticRunCache runCache,
    MonitorInventoryReader monitorReader,
    IAppLogger logger) : IGamingReadinessService
{
    public Task<GamingReadinessResult> EvaluateAsync(CancellationToken cancellationToken = default)
    {
        (int? width, int? height, int? hz) current = (null, null, null);
        try
        {
            current = monitorReader.TryGetCurrentDisplaySettings();
        }
        catch (Exception ex)
        {
            logger.Warning("Gaming Readiness could not read current display settings.", ("error", ex.Message));
        }

        // No diagnostic run is started here; the result depends on whatever run the cache holds.
        var result = GamingReadinessRules.Evaluate(runCache.Last, current, DateTimeOffset.Now);
        return Task.FromResult(result);
    }
}
