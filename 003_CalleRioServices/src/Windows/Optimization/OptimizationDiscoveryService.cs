using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Services.Windows.Optimization;

/// <summary>
/// The optimization discovery implementation — see <see cref="IOptimizationDiscoveryService"/>.
/// It gathers the latest diagnostic run, the temp-file preview, the startup items and the gaming
/// readiness result, and hands them to <see cref="OptimizationDiscoveryRules.Discover"/>. It only
/// lists candidate actions; it changes nothing. A source that fails is logged and passed on as
/// unknown (null or empty), so discovery still returns the actions the other sources support.
/// </summary>
public sealed class OptimizationDiscoveryService : IOptimizationDiscoveryService
{
    private readonly IDiagnosticRunCache _runCache;
    private readonly ITempCleanupService _tempCleanupService;
    private readonly IStartupOptimizationService _startupOptimizationService;
    private readonly IGamingReadinessService _gamingReadinessService;
    private readonly IAppLogger _logger;

    public OptimizationDiscoveryService(
        IDiagnosticRunCache runCache,
        ITempCleanupService tempCleanupService,
        IStartupOptimizationService startupOptimizationService,
        IGamingReadinessService gamingReadinessService,
        IAppLogger logger)
    {
        _runCache = runCache;
        _tempCleanupService = tempCleanupService;
        _startupOptimizationService = startupOptimizationService;
        _gamingReadinessService = gamingReadinessService;
        _logger = logger;
    }

    public async Task<IReadOnlyList<OptimizationAction>> DiscoverAsync(CancellationToken cancellationToken = default)
    {
        TempCleanupPreview? tempPreview = null;
        try
        {
            tempPreview = await _tempCleanupService.PreviewAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.Warning("Optimization discovery could not preview temporary files.", ("error", ex.Message));
        }

        IReadOnlyList<StartupItemInfo> startupItems = Array.Empty<StartupItemInfo>();
        try
        {
            startupItems = await _startupOptimizationService.GetStartupItemsAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.Warning("Optimization discovery could not list startup items.", ("error", ex.Message));
        }

        GamingReadinessResult? gamingReadiness = null;
        try
        {
            gamingReadiness = await _gamingReadinessService.EvaluateAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.Warning("Optimization discovery could not evaluate gaming readiness.", ("error", ex.Message));
        }

        return OptimizationDiscoveryRules.Discover(_runCache.Last, tempPreview, startupItems, gamingReadiness);
    }
}
